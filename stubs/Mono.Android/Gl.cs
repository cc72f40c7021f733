// Stand-in for Android.Opengl (EGL14, GLES20, Matrix): plain bookkeeping; drawing copies the bound texture's frame to the current surface.
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Views;

namespace Android.Opengl
{
    public class EGLDisplay : Java.Lang.Object
    {
    }

    public class EGLConfig : Java.Lang.Object
    {
    }

    public class EGLContext : Java.Lang.Object
    {
        internal int ClientVersion;
    }

    public class EGLSurface : Java.Lang.Object
    {
        internal int Width, Height;
        internal Surface Window;
        internal Frame? BackBuffer;
        internal bool Destroyed;
    }

    public static class EGL14
    {
        public const int EglDefaultDisplay = 0;
        public const int EglSuccess = 0x3000;
        public const int EglNotInitialized = 0x3001;
        public const int EglBadContext = 0x3006;
        public const int EglBadNativeWindow = 0x300B;
        public const int EglBadSurface = 0x300D;
        public const int EglAlphaSize = 0x3021;
        public const int EglBlueSize = 0x3022;
        public const int EglGreenSize = 0x3023;
        public const int EglRedSize = 0x3024;
        public const int EglNone = 0x3038;
        public const int EglRenderableType = 0x3040;
        public const int EglHeight = 0x3056;
        public const int EglWidth = 0x3057;
        public const int EglContextClientVersion = 0x3098;
        public const int EglOpenglEs2Bit = 4;

        public static readonly EGLDisplay EglNoDisplay = new EGLDisplay();
        public static readonly EGLContext EglNoContext = new EGLContext();
        public static readonly EGLSurface EglNoSurface = new EGLSurface();

        private static readonly EGLDisplay _display = new EGLDisplay();
        /// <summary>As on Android, EglInitialize and EglTerminate are counted on the display.</summary>
        private static int _initializeCount;
        private static bool _initialized => _initializeCount > 0;
        [ThreadStatic] private static int _error;
        [ThreadStatic] internal static EGLSurface CurrentSurface;
        [ThreadStatic] internal static EGLContext CurrentContext;

        private static bool Fail(int error)
        {
            _error = error;
            return false;
        }

        public static int EglGetError()
        {
            var error = _error == 0 ? EglSuccess : _error;
            _error = EglSuccess;
            return error;
        }

        public static EGLDisplay EglGetDisplay(int displayId) => displayId == EglDefaultDisplay ? _display : EglNoDisplay;

        /// <summary>
        /// This always reports version 1.4, whatever EGL the device has.
        /// </summary>
        public static bool EglInitialize(EGLDisplay dpy, int[] major, int majorOffset, int[] minor, int minorOffset)
        {
            if (dpy != _display) return Fail(0x3008);
            System.Threading.Interlocked.Increment(ref _initializeCount);
            major[majorOffset] = 1;
            minor[minorOffset] = 4;
            return true;
        }

        /// <summary>One RGBA8888 config that renders OpenGL ES 2; a request for other sizes finds none.</summary>
        public static bool EglChooseConfig(EGLDisplay dpy, int[] attribList, int attribListOffset, EGLConfig[] configs, int configsOffset, int configSize, int[] numConfig, int numConfigOffset)
        {
            if (!_initialized) return Fail(EglNotInitialized);
            var fits = true;
            for (int i = attribListOffset; i + 1 < attribList.Length && attribList[i] != EglNone; i += 2)
            {
                if (attribList[i] == EglRenderableType) fits &= (attribList[i + 1] & EglOpenglEs2Bit) != 0;
                else if (attribList[i] >= EglAlphaSize && attribList[i] <= EglRedSize) fits &= attribList[i + 1] <= 8;
            }
            numConfig[numConfigOffset] = fits && configSize > 0 ? 1 : 0;
            if (fits && configSize > 0) configs[configsOffset] = new EGLConfig();
            return true;
        }

        public static EGLContext EglCreateContext(EGLDisplay dpy, EGLConfig config, EGLContext shareContext, int[] attribList, int offset)
        {
            if (!_initialized || config == null) { Fail(EglNotInitialized); return EglNoContext; }
            var context = new EGLContext { ClientVersion = 1 };
            for (int i = offset; i + 1 < attribList.Length && attribList[i] != EglNone; i += 2)
                if (attribList[i] == EglContextClientVersion) context.ClientVersion = attribList[i + 1];
            _error = EglSuccess;
            return context;
        }

        public static bool EglDestroyContext(EGLDisplay dpy, EGLContext ctx)
        {
            if (ctx == null || ctx == EglNoContext) return Fail(EglBadContext);
            return true;
        }

        public static bool EglTerminate(EGLDisplay dpy)
        {
            if (dpy != _display) return Fail(0x3008);
            if (_initialized) System.Threading.Interlocked.Decrement(ref _initializeCount);
            return true;
        }

        /// <summary>
        /// An unknown attribute returns false without recording an error, whereas EGL sets
        /// EGL_BAD_ATTRIBUTE.
        /// </summary>
        public static bool EglQueryContext(EGLDisplay dpy, EGLContext ctx, int attribute, int[] value, int offset)
        {
            if (attribute != EglContextClientVersion) return false;
            value[offset] = ctx.ClientVersion;
            return true;
        }

        /// <summary>
        /// This checks neither the display, the config nor initialization, and never fails, unlike
        /// EGL, which reports errors for these.
        /// </summary>
        public static EGLSurface EglCreatePbufferSurface(EGLDisplay dpy, EGLConfig config, int[] attribList, int offset)
        {
            var surface = new EGLSurface();
            for (int i = offset; i + 1 < attribList.Length && attribList[i] != EglNone; i += 2)
            {
                if (attribList[i] == EglWidth) surface.Width = attribList[i + 1];
                if (attribList[i] == EglHeight) surface.Height = attribList[i + 1];
            }
            return surface;
        }

        /// <summary>A window surface on a Surface (for instance a codec's input): swapping it queues the drawn frame there.</summary>
        public static EGLSurface EglCreateWindowSurface(EGLDisplay dpy, EGLConfig config, Java.Lang.Object win, int[] attribList, int offset)
        {
            if (!(win is Surface window) || !window.IsValid)
            {
                Fail(EglBadNativeWindow);
                return EglNoSurface;
            }
            _error = EglSuccess;
            return new EGLSurface { Window = window, Width = window.Width, Height = window.Height };
        }

        public static bool EglDestroySurface(EGLDisplay dpy, EGLSurface surface)
        {
            if (surface == null || surface == EglNoSurface || surface.Destroyed) return Fail(EglBadSurface);
            surface.Destroyed = true;
            return true;
        }

        /// <summary>
        /// The display and the read surface are not checked here; only the draw surface becomes
        /// current.
        /// </summary>
        public static bool EglMakeCurrent(EGLDisplay dpy, EGLSurface draw, EGLSurface read, EGLContext ctx)
        {
            if (ctx == EglNoContext)
            {
                if (draw != EglNoSurface || read != EglNoSurface) return Fail(0x3009);
                CurrentSurface = null;
                CurrentContext = null;
                return true;
            }
            if (!_initialized) return Fail(EglNotInitialized);
            if (ctx == null) return Fail(EglBadContext);
            if (draw == null || draw == EglNoSurface || draw.Destroyed) return Fail(EglBadSurface);
            CurrentSurface = draw;
            CurrentContext = ctx;
            return true;
        }

        /// <summary>
        /// An unknown attribute returns false without recording an error, whereas EGL sets
        /// EGL_BAD_ATTRIBUTE.
        /// </summary>
        public static bool EglQuerySurface(EGLDisplay dpy, EGLSurface surface, int attribute, int[] value, int offset)
        {
            if (surface == null || surface.Destroyed) return Fail(EglBadSurface);
            if (attribute == EglWidth) value[offset] = surface.Width;
            else if (attribute == EglHeight) value[offset] = surface.Height;
            else return false;
            return true;
        }

        public static bool EglSwapBuffers(EGLDisplay dpy, EGLSurface surface)
        {
            if (surface == null || surface.Destroyed || (surface.Window != null && !surface.Window.IsValid)) return Fail(EglBadSurface);
            // As on Android, every swap queues a buffer, a blank one (frame 0) when nothing was drawn.
            if (surface.Window != null)
                surface.Window.Queue((surface.BackBuffer ?? default) with { Width = surface.Width, Height = surface.Height, TimeNs = Java.Lang.JavaSystem.NanoTime() });
            surface.BackBuffer = null;
            return true;
        }
    }

    public static class GLES20
    {
        public const int GlNone = 0;
        public const int GlNoError = 0;
        public const int GlTrue = 1;
        public const int GlTriangleStrip = 5;
        public const int GlInvalidOperation = 0x502;
        public const int GlFloat = 0x1406;
        public const int GlNearest = 0x2600;
        public const int GlTextureMagFilter = 0x2800;
        public const int GlTextureMinFilter = 0x2801;
        public const int GlTextureWrapS = 0x2802;
        public const int GlTextureWrapT = 0x2803;
        public const int GlColorBufferBit = 0x4000;
        public const int GlClampToEdge = 0x812F;
        public const int GlTexture0 = 0x84C0;
        public const int GlFragmentShader = 0x8B30;
        public const int GlVertexShader = 0x8B31;
        public const int GlCompileStatus = 0x8B81;
        public const int GlLinkStatus = 0x8B82;
        public const int GlTextureExternalOes = 0x8D65;

        private static readonly object _gate = new object();
        private static readonly Dictionary<int, string> _shaders = new Dictionary<int, string>();
        private static readonly Dictionary<int, List<int>> _programs = new Dictionary<int, List<int>>();
        private static readonly HashSet<int> _linked = new HashSet<int>();
        private static readonly Dictionary<int, SurfaceTexture> _textures = new Dictionary<int, SurfaceTexture>();
        private static int _nextName = 1;
        [ThreadStatic] private static int _error;
        [ThreadStatic] private static int _program;
        [ThreadStatic] private static int _externalTexture;

        internal static void Attach(int texture, SurfaceTexture surfaceTexture)
        {
            lock (_gate) _textures[texture] = surfaceTexture;
        }

        internal static void Detach(int texture, SurfaceTexture surfaceTexture)
        {
            lock (_gate) if (_textures.TryGetValue(texture, out var current) && current == surfaceTexture) _textures.Remove(texture);
        }

        /// <summary>GL calls need a current context; without one they fail with GL_INVALID_OPERATION.</summary>
        private static bool HasContext()
        {
            if (EGL14.CurrentContext != null) return true;
            _error = GlInvalidOperation;
            return false;
        }

        public static int GlGetError()
        {
            var error = _error;
            _error = GlNoError;
            return error;
        }

        public static int GlCreateShader(int type)
        {
            if (!HasContext()) return 0;
            lock (_gate) { _shaders[_nextName] = null; return _nextName++; }
        }

        public static void GlShaderSource(int shader, string source)
        {
            lock (_gate) _shaders[shader] = source;
        }

        /// <summary>
        /// Nothing is compiled here, so GlGetShaderiv reports success for any non-empty source,
        /// whatever pname asks; real GLES reports syntax errors and fills the info log.
        /// </summary>
        public static void GlCompileShader(int shader)
        {
        }

        public static void GlGetShaderiv(int shader, int pname, int[] parameters, int offset)
        {
            lock (_gate) parameters[offset] = _shaders.TryGetValue(shader, out var source) && !string.IsNullOrEmpty(source) ? 1 : 0;
        }

        public static string GlGetShaderInfoLog(int shader) => string.Empty;

        public static void GlDeleteShader(int shader)
        {
            lock (_gate) _shaders.Remove(shader);
        }

        public static int GlCreateProgram()
        {
            if (!HasContext()) return 0;
            lock (_gate) { _programs[_nextName] = new List<int>(); return _nextName++; }
        }

        public static void GlAttachShader(int program, int shader)
        {
            lock (_gate) _programs[program].Add(shader);
        }

        /// <summary>Links when two compiled shaders are attached.</summary>
        public static void GlLinkProgram(int program)
        {
            lock (_gate)
                if (_programs[program].Count == 2 && _programs[program].TrueForAll(s => !string.IsNullOrEmpty(_shaders.GetValueOrDefault(s)))) _linked.Add(program);
        }

        public static void GlGetProgramiv(int program, int pname, int[] parameters, int offset)
        {
            lock (_gate) parameters[offset] = _linked.Contains(program) ? GlTrue : 0;
        }

        public static void GlDeleteProgram(int program)
        {
            lock (_gate) { _programs.Remove(program); _linked.Remove(program); }
        }

        public static void GlUseProgram(int program) => _program = program;

        /// <summary>
        /// Every name gets a location here, never -1, unlike GLES, which returns -1 for a name the
        /// program does not use.
        /// </summary>
        public static int GlGetAttribLocation(int program, string name) => name == "aPosition" ? 0 : 1;

        public static int GlGetUniformLocation(int program, string name) => name.GetHashCode() & 0xFF;

        /// <summary>
        /// Uniforms, vertex data, texture units, parameters and the viewport are all dropped here,
        /// so drawing copies the frame untransformed, whatever matrix or geometry the caller
        /// supplies.
        /// </summary>
        public static void GlUniformMatrix4fv(int location, int count, bool transpose, float[] value, int offset)
        {
        }

        public static void GlVertexAttribPointer(int indx, int size, int type, bool normalized, int stride, Java.Nio.Buffer ptr)
        {
        }

        public static void GlEnableVertexAttribArray(int index)
        {
        }

        public static void GlActiveTexture(int texture)
        {
        }

        public static void GlGenTextures(int n, int[] textures, int offset)
        {
            lock (_gate) for (int i = 0; i < n; i++) textures[offset + i] = _nextName++;
        }

        public static void GlDeleteTextures(int n, int[] textures, int offset)
        {
            lock (_gate) for (int i = 0; i < n; i++) _textures.Remove(textures[offset + i]);
        }

        /// <summary>
        /// Only the external OES target is tracked here; binds to other targets are ignored.
        /// </summary>
        public static void GlBindTexture(int target, int texture)
        {
            if (target == GlTextureExternalOes) _externalTexture = texture;
        }

        public static void GlTexParameteri(int target, int pname, int param)
        {
        }

        public static void GlViewport(int x, int y, int width, int height)
        {
        }

        /// <summary>With a linked program in use, draws the frame latched on the bound external texture into the current surface.</summary>
        public static void GlDrawArrays(int mode, int first, int count)
        {
            if (!HasContext()) return;
            SurfaceTexture texture;
            lock (_gate)
            {
                if (!_linked.Contains(_program)) { _error = GlInvalidOperation; return; }
                _textures.TryGetValue(_externalTexture, out texture);
            }
            if (texture?.Current != null) EGL14.CurrentSurface.BackBuffer = texture.Current;
        }

        /// <summary>
        /// The mask is ignored here, and the back buffer goes back to no frame, which a swap then
        /// queues as the blank frame.
        /// </summary>
        public static void GlClear(int mask)
        {
            if (HasContext()) EGL14.CurrentSurface.BackBuffer = null;
        }

        public static void GlFlush()
        {
        }
    }

    public static class Matrix
    {
        public static void SetIdentityM(float[] sm, int smOffset)
        {
            for (int i = 0; i < 16; i++) sm[smOffset + i] = i % 5 == 0 ? 1 : 0;
        }

        /// <summary>Multiplies the column-major matrix in place by a rotation of a degrees about (x, y, z).</summary>
        public static void RotateM(float[] m, int mOffset, float a, float x, float y, float z)
        {
            var length = MathF.Sqrt(x * x + y * y + z * z);
            x /= length; y /= length; z /= length;
            var rad = a * MathF.PI / 180;
            float s = MathF.Sin(rad), c = MathF.Cos(rad), nc = 1 - c;
            var r = new float[]
            {
                x * x * nc + c, y * x * nc + z * s, x * z * nc - y * s, 0,
                x * y * nc - z * s, y * y * nc + c, y * z * nc + x * s, 0,
                x * z * nc + y * s, y * z * nc - x * s, z * z * nc + c, 0,
                0, 0, 0, 1,
            };
            var result = new float[16];
            for (int col = 0; col < 4; col++)
                for (int row = 0; row < 4; row++)
                    for (int k = 0; k < 4; k++)
                        result[col * 4 + row] += m[mOffset + k * 4 + row] * r[col * 4 + k];
            Array.Copy(result, 0, m, mOffset, 16);
        }
    }
}
