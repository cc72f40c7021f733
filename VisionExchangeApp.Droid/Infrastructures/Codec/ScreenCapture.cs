/*
 * Copies frames that a producer draws into an input Surface onto an output Surface, using EGL and
 * OpenGL ES 2.0 on a background thread, optionally turned 90 degrees. StartTaskAsync starts
 * CaptureTask, which builds the EGL display and context, a 1x1 pbuffer, the shader program, an
 * external texture, the SurfaceTexture behind InputSurface and a window surface over the output,
 * then signals _initialized and runs CaptureLoop. The loop polls flags written from other threads:
 * _finished from Stop, _requestSurfaceUpdate from UpdateTaskAsync and _frameAvailable from
 * OnFrameAvailable. Drawn frames are paced to the frame rate and held back while too many captures
 * are ahead of the times passed to ReportEncodedFramePresentationTime. When the loop ends, or init
 * fails, FinishCapture releases everything on the same thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Opengl;
using Android.Util;
using Android.Views;
using Serilog;
using Java.Lang;
using Java.Nio;
using Java.Util.Concurrent;
using Matrix = Android.Opengl.Matrix;

namespace VisionExchangeApp.Infrastructures.Codec
{
    public class ScreenCapture
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Handed out through InputSurface; it wraps _inputTexture and is replaced together with it
        /// on each surface update.
        /// </summary>
        private Surface _inputSurface;
        private SurfaceTexture _inputTexture;
        /// <summary>
        /// Output Surface given by the caller; FinishCapture releases it, so it is owned here once
        /// passed in.
        /// </summary>
        private Surface _outputSurface;

        /// <summary>
        /// 1x1 pbuffer that is current whenever nothing is being drawn: InitGLES makes it current
        /// to set up GL state, and DrawWithInputTexture switches back to it after each frame.
        /// </summary>
        private EGLSurface _dummyEGLSurface = EGL14.EglNoSurface;
        /// <summary>
        /// Window surface over _outputSurface that frames are drawn and swapped into; destroyed and
        /// recreated on every surface update.
        /// </summary>
        private EGLSurface _outputEGLSurface;
        private EGLDisplay _eglDisplay = EGL14.EglNoDisplay;
        private EGLContext _eglContext = EGL14.EglNoContext;
        /// <summary>
        /// Config chosen in InitEGL; the same config is used for the pbuffer, every window surface
        /// and the context.
        /// </summary>
        private EGLConfig _eglConfig = null;

        private int _width;
        private int _height;
        private bool _tiltToCapture;
        /// <summary>
        /// Frame interval in microseconds, 1000000 / frameRate; 30 fps gives 33333.
        /// </summary>
        private long _intervalUSec;
        /// <summary>
        /// Latest presentation time reported by the encoder side, in microseconds; the loop
        /// compares it with its own capture times to hold back drawing.
        /// </summary>
        private long _encodedFrameTimeUSec=0;
        /// <summary>
        /// Capture times of the three most recent drawn frames in microseconds, newest at index 0;
        /// shifted by one slot on each drawn frame.
        /// </summary>
        private long[] _lastCaptureFrameTimesUSec = new long[] {0, 0, 0};

        /// <summary>
        /// Zero means no program; DrawBuffer draws nothing while it is not positive.
        /// </summary>
        private int _program = 0;
        /// <summary>
        /// Name of the external texture each SurfaceTexture streams into; kept across surface
        /// updates, where only the SurfaceTexture around it is recreated.
        /// </summary>
        private int _textureId;

        private FloatBuffer _vertex;
        private FloatBuffer _texCoord;

        /// <summary>
        /// Attribute and uniform locations, looked up once in InitGLES.
        /// </summary>
        private int _positionLoc;
        private int _textureCoordLoc;
        private int _mvpMatrixLoc;
        private int _texMatrixLoc;
        /// <summary>
        /// Vertex transform: identity, or a 90 degree turn about the z axis when _tiltToCapture is
        /// set; rebuilt on each surface update.
        /// </summary>
        private float[] _mvpMatrix = new float[16];
        /// <summary>
        /// Filled from SurfaceTexture.GetTransformMatrix for each drawn frame and uploaded as
        /// uTexMatrix.
        /// </summary>
        private float[] _texMatrix = new float[16];

        private readonly int ROTATION_ANGLE_IN_DEGREE = 90;

     
        /// <summary>
        /// Manual-reset event that StartTaskAsync waits on; CaptureTask sets it after init whether
        /// it succeeds or fails, and resets it when the loop ends.
        /// </summary>
        private ManualResetEvent _initialized = new ManualResetEvent(false);
        /// <summary>
        /// Read by the capture loop on every pass; Stop or a failed init sets it, and once it is
        /// set, MakeCurrent and drawing errors are no longer logged.
        /// </summary>
        private bool _finished = false;
        /// <summary>
        /// Set by OnFrameAvailable; the loop updates and draws the texture only once it is true.
        /// </summary>
        private bool _frameAvailable = false;
        /// <summary>
        /// Set by the loop when it has applied a surface update or is finishing, which ends the
        /// wait in UpdateTaskAsync.
        /// </summary>
        private ManualResetEvent _surfaceUpdated = new ManualResetEvent(false);
        /// <summary>
        /// Raised by UpdateTaskAsync after the new values are stored; the loop clears it once the
        /// new surfaces are built.
        /// </summary>
        private bool _requestSurfaceUpdate = false;

        private static int VERTEX_NUM = 4;
        /// <summary>
        /// Eight floats per buffer (4 vertices of 2 components); used as a byte stride it also
        /// equals one vertex of two 4-byte floats.
        /// </summary>
        private static int VERTEX_SZ = VERTEX_NUM * 2;
        private static int FLOAT_SZ = 4;
        /// <summary>
        /// Corners of a quad that fills clip space, ordered for a triangle strip so the four
        /// vertices form two triangles.
        /// </summary>
        private static float[] VERTICES = new float[]{1.0f,  1.0f,
                                         -1.0f,  1.0f,
                                          1.0f, -1.0f,
                                         -1.0f, -1.0f };
        /// <summary>
        /// Matched to VERTICES by index, so corner (1,1) samples texture point (1,1) before
        /// uTexMatrix is applied.
        /// </summary>
        private static float[] TEXCOORD = new float[]{1.0f, 1.0f,
                                         0.0f, 1.0f,
                                         1.0f, 0.0f,
                                         0.0f, 0.0f };

        /// <summary>
        /// Transforms each corner by uMvpMatrix and each texture coordinate by uTexMatrix, passing
        /// only xy to the fragment stage.
        /// </summary>
        private static string VERTEX_SHADER_SRC = "#version 100\n" +
                    "uniform mat4 uMvpMatrix;\n" +
                    "uniform mat4 uTexMatrix;\n" +
                    "attribute highp vec4 aPosition;\n" +
                    "attribute highp vec4 aTextureCoord;\n" +
                    "varying highp vec2 vTextureCoord;\n" +
                    "void main() {\n" +
                    "    gl_Position = uMvpMatrix * aPosition;\n" +
                    "    vTextureCoord = (uTexMatrix * aTextureCoord).xy;\n" +
                    "}\n";

        /// <summary>
        /// Samples through samplerExternalOES, which the extension line enables; a SurfaceTexture's
        /// image is read as an external texture.
        /// </summary>
        private static string FRAGMENT_SHADER_SRC = "#version 100\n" +
                    "#extension GL_OES_EGL_image_external : require\n" +
                    "precision mediump float;\n" +
                    "uniform samplerExternalOES sTexture;\n" +
                    "varying highp vec2 vTextureCoord;\n" +
                    "void main() {\n" +
                    "  gl_FragColor = texture2D(sTexture, vTextureCoord);\n" +
                    "}\n";

        public ScreenCapture(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Checks GlGetError after each call; any failure is logged and returns 0, which callers
        /// treat as failure, and only a failed compile deletes the shader object.
        /// </summary>
        private int CreateShader(int shaderType, string shaderSource)
        {
            int shader = GLES20.GlCreateShader(shaderType);
            int[] status = new int[1];

            int err = GLES20.GlGetError();
            if (err != GLES20.GlNoError)
            {
                _logger.Error("GlCreateShader err=0x{0:x}", err);
                return 0;
            }

            GLES20.GlShaderSource(shader, shaderSource);
            err = GLES20.GlGetError();
            if (err != GLES20.GlNoError)
            {
                _logger.Error("GlShaderSource err=0x{0:x}", err);
                return 0;
            }

            GLES20.GlCompileShader(shader);
            err = GLES20.GlGetError();
            if (err != GLES20.GlNoError)
            {
                _logger.Error("GlCompileShader err=0x{0:x}", err);
                return 0;
            }

            // A failed compile raises no GL error, so the compile status is queried separately and
            // the info log is written out.
            GLES20.GlGetShaderiv(shader, GLES20.GlCompileStatus, status, 0);
            if (status[0] == 0)
            {
                _logger.Error("GlGetShaderiv no status");
                _logger.Error(GLES20.GlGetShaderInfoLog(shader));
                GLES20.GlDeleteShader(shader);
                return 0;
            }

            return shader;
        }

        /// <summary>
        /// Compiles both shaders and links them into one program; returns 0 if any step fails,
        /// otherwise the linked program name.
        /// </summary>
        private int CreateShaderProgram()
        {
            int vtxShader = CreateShader(GLES20.GlVertexShader, ScreenCapture.VERTEX_SHADER_SRC);
            if (vtxShader == 0)
            {
                return 0;
            }

            int frgShader = CreateShader(GLES20.GlFragmentShader, ScreenCapture.FRAGMENT_SHADER_SRC);
            if (frgShader == 0)
            {
                return 0;
            }

            int program = GLES20.GlCreateProgram();
            if (program == 0)
            {
                _logger.Error("GlCreateProgram err=0x{0:x}", GLES20.GlGetError());
                return 0;
            }
            GLES20.GlAttachShader(program, vtxShader);
            GLES20.GlAttachShader(program, frgShader);
            GLES20.GlLinkProgram(program);
            int[] linkStatus = new int[1];
            GLES20.GlGetProgramiv(program, GLES20.GlLinkStatus, linkStatus, 0);
            if (linkStatus[0] != GLES20.GlTrue)
            {
                _logger.Error("GlGetProgramiv status={0} err=0x{1:x}", linkStatus[0], GLES20.GlGetError());
                GLES20.GlDeleteProgram(program);
                return 0;
            }

            return program;
        } 

        /// <summary>
        /// GL calls need a current context, so the dummy pbuffer is made current first. It then
        /// fills the vertex buffers, builds and binds the program, uploads both matrices, points
        /// the attributes at the buffers and creates the external texture; DrawBuffer relies on
        /// this attribute and texture setup staying in the context.
        /// </summary>
        private bool InitGLES()
        {
            if (!MakeCurrent(_dummyEGLSurface))
            {
                _logger.Error("MakeCurrent dummy EGLSurface fail");
                return false;
            }

            // Direct buffers in native byte order hold the data GL reads; 8 floats take 32 bytes.
            // Flip moves the position back to 0 so GL reads from the first float.
            _vertex = ByteBuffer.AllocateDirect(ScreenCapture.VERTEX_SZ * ScreenCapture.FLOAT_SZ).Order(ByteOrder.NativeOrder()).AsFloatBuffer();
            _vertex.Put(ScreenCapture.VERTICES);
            _vertex.Flip();

            _texCoord = ByteBuffer.AllocateDirect(ScreenCapture.VERTEX_SZ * ScreenCapture.FLOAT_SZ).Order(ByteOrder.NativeOrder()).AsFloatBuffer();
            _texCoord.Put(ScreenCapture.TEXCOORD);
            _texCoord.Flip();

             _program = CreateShaderProgram();
            if (_program == 0)
            {
                _logger.Error("CreateShader fail");
                return false;
            }
            GLES20.GlUseProgram(_program);

            _positionLoc = GLES20.GlGetAttribLocation(_program, "aPosition");
            _textureCoordLoc = GLES20.GlGetAttribLocation(_program, "aTextureCoord");
            _mvpMatrixLoc = GLES20.GlGetUniformLocation(_program, "uMvpMatrix");
            _texMatrixLoc = GLES20.GlGetUniformLocation(_program, "uTexMatrix");

            Matrix.SetIdentityM(_mvpMatrix, 0);
            // _mvpMatrix is still identity here, so uTexMatrix starts as identity; this upload has
            // to come before the rotation below changes _mvpMatrix.
            GLES20.GlUniformMatrix4fv(_texMatrixLoc, 1, false, _mvpMatrix, 0);

            if (_tiltToCapture)
            {
                Matrix.RotateM(_mvpMatrix, 0, ROTATION_ANGLE_IN_DEGREE, 0.0f, 0.0f, 1.0f);
            }

            GLES20.GlUniformMatrix4fv(_mvpMatrixLoc, 1, false, _mvpMatrix, 0);

            // A stride of 8 bytes spans one two-float vertex, so the pairs are read tightly
            // packed.
            GLES20.GlVertexAttribPointer(_positionLoc, 2, GLES20.GlFloat, false, ScreenCapture.VERTEX_SZ, _vertex);
            GLES20.GlVertexAttribPointer(_textureCoordLoc, 2, GLES20.GlFloat, false, ScreenCapture.VERTEX_SZ, _texCoord);
            GLES20.GlEnableVertexAttribArray(_positionLoc);
            GLES20.GlEnableVertexAttribArray(_textureCoordLoc);

            int[] tex = new int[1];
            // Unit 0 with the external target; clamping and nearest filtering are set on it once.
            GLES20.GlActiveTexture(GLES20.GlTexture0);
            GLES20.GlGenTextures(1, tex, 0);
            _textureId = tex[0];
            GLES20.GlBindTexture(GLES20.GlTextureExternalOes, _textureId);
            GLES20.GlTexParameteri(GLES20.GlTextureExternalOes, GLES20.GlTextureWrapS, GLES20.GlClampToEdge);
            GLES20.GlTexParameteri(GLES20.GlTextureExternalOes, GLES20.GlTextureWrapT, GLES20.GlClampToEdge);
            GLES20.GlTexParameteri(GLES20.GlTextureExternalOes, GLES20.GlTextureMinFilter, GLES20.GlNearest);
            GLES20.GlTexParameteri(GLES20.GlTextureExternalOes, GLES20.GlTextureMagFilter, GLES20.GlNearest);

            return true;
        }

        /// <summary>
        /// A returned EglNoSurface means the pbuffer could not be created.
        /// </summary>
        private bool InitDummySurface()
        {
            int[] attrs = new int[]
            {
                EGL14.EglWidth, 1,
                EGL14.EglHeight,1,
                EGL14.EglNone
            };
            _dummyEGLSurface = EGL14.EglCreatePbufferSurface(_eglDisplay, _eglConfig, attrs, 0);
            if (_dummyEGLSurface == EGL14.EglNoSurface)
            {
                _logger.Error("CreatePbufferSurface error=0x{0:x}", EGL14.EglGetError());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sets up the default display, a config and an ES 2 context, then unbinds the context so a
        /// later MakeCurrent attaches it to a surface on the capture thread.
        /// </summary>
        private bool InitEGL()
        {
            _eglDisplay = EGL14.EglGetDisplay(EGL14.EglDefaultDisplay);
            if (_eglDisplay == EGL14.EglNoDisplay)
            {
                _logger.Error("EglGetDisplay error=0x{0:x}", EGL14.EglGetError());
                return false;
            }

            int[] version = new int[2];
            // Major and minor version land in version[0] and version[1].
            if (!EGL14.EglInitialize(_eglDisplay, version, 0, version, 1))
            {
                // Null marks the display as not initialized; FinishCapture skips EglTerminate for
                // null.
                _eglDisplay = null;
                _logger.Error("EglInitialize error=0x{0:x}", EGL14.EglGetError());
                return false;
            }

            // Key/value pairs; EGL stops at the first EglNone, so the pairs after it are ignored.
            // Indices 3, 5 and 7 hold the red, green and blue sizes so they can be rewritten
            // below.
            int[] attrib = new int[]
            {
                EGL14.EglRenderableType, EGL14.EglOpenglEs2Bit,
                EGL14.EglRedSize, 8,
                EGL14.EglGreenSize, 8,
                EGL14.EglBlueSize, 8,
                EGL14.EglAlphaSize, 8,
                EGL14.EglNone, EGL14.EglNone,
                EGL14.EglNone, EGL14.EglNone,
                EGL14.EglNone, EGL14.EglNone
            };

            EGLConfig[] configs = new EGLConfig[1];
            int[] numConfig = new int[1];
            EGL14.EglChooseConfig(_eglDisplay, attrib, 0, configs, 0, configs.Length, numConfig, 0);
            // Only one config is requested; a null first entry means none matched.
            if (configs[0] == null)
            {
                // Retries with red, green and blue at 5, 6 and 5 bits; alpha at index 9 stays 8.
                attrib[3] = 5;
                attrib[5] = 6;
                attrib[7] = 5;
                EGL14.EglChooseConfig(_eglDisplay, attrib, 0, configs, 0, configs.Length, numConfig, 0);
            }
            if (configs[0] == null)
            {
                _logger.Error("EglChooseConfig error=0x{0:x}", EGL14.EglGetError());
                return false;
            }
            _eglConfig = configs[0];

            // Requests an OpenGL ES 2 context, matching the #version 100 shaders.
            int[] ctxAttrib = new int[] { EGL14.EglContextClientVersion, 2, EGL14.EglNone };
            _eglContext = EGL14.EglCreateContext(_eglDisplay, _eglConfig, EGL14.EglNoContext, ctxAttrib, 0);
            int err = EGL14.EglGetError();
            if (err != EGL14.EglSuccess)
            {
                _logger.Error("EglCreateContext error=0x{0:x}", err);
                return false;
            }

            int[] clientVersion = new int[1];
            EGL14.EglQueryContext(_eglDisplay, _eglContext, EGL14.EglContextClientVersion, clientVersion, 0);
            _logger.Debug("ScreenCapture: Context Version={0}", clientVersion[0]);

            // A failed unbind is only logged and setup still counts as successful.
            if (!EGL14.EglMakeCurrent(_eglDisplay, EGL14.EglNoSurface, EGL14.EglNoSurface, EGL14.EglNoContext))
            {
                _logger.Debug("ScreenCapture: MakeCurrent no surface, no context");
            }

            return true;
        }

        /// <summary>
        /// Returns once the capture thread has finished initializing; throws if InitCapture
        /// failed.
        /// </summary>
        public async Task StartTaskAsync(Surface outputSurface, int width, int height, bool tiltToCapture, int frameRate)
        {
            _logger.Debug("Start Initializing ScreenCapture");
            // CaptureTask runs on the thread pool for the whole capture and is not awaited; its
            // outcome reaches this method only through _initialized and _finished.
            Task.Run(() => CaptureTask(outputSurface, width, height, tiltToCapture, frameRate));
            // WaitOne blocks, so it runs in its own task rather than on the caller's thread.
            await Task.Factory.StartNew(()=>_initialized.WaitOne() );
            if (_finished)
            {
                throw new InvalidOperationException("ScreenCapture initialization failed");
            }
            _logger.Debug("ScreenCapture Initialied");
        }

        public void Update()
        {

        }

        /// <summary>
        /// Does nothing once capture has finished. Stores the new target, size and tilt, then
        /// raises the request flag last so the loop reads the new values when it sees it; resetting
        /// _surfaceUpdated first keeps an earlier Set from ending the wait.
        /// </summary>
        public async Task UpdateTaskAsync(Surface outputSurface, int width, int height, bool tiltToCapture)
        {
            if (!_finished)
            {
                _outputSurface = outputSurface;
                _width = width;
                _height = height;
                _tiltToCapture = tiltToCapture;
                _surfaceUpdated.Reset();
                _requestSurfaceUpdate = true;
                // A loop that has already finished sets the event no more.
                await Task.Factory.StartNew(() => _finished || _surfaceUpdated.WaitOne());
            }
        }

        public void Update(int frameRate)
        {
            // Takes effect at the loop's next pacing step; a frameRate of 0 throws
            // DivideByZeroException.
            _intervalUSec = (1000000L) / frameRate;
        }

        public void Stop()
        {
            _logger.Debug("Stop ScreenCapture");
            // Only raises the flag; the loop sees it on its next pass and FinishCapture runs on
            // the capture thread, so resources can still be held when this returns.
            _finished = true;
        }

        public void ReportEncodedFramePresentationTime(long presentationTimeUSec)
        {
            // The capture loop holds back drawing while this value lags its own capture times; see
            // CaptureLoop.
            _encodedFrameTimeUSec = presentationTimeUSec;
        }

        public Surface InputSurface
        {
            // Null until init succeeds and replaced on every surface update, so it has to be read
            // again after UpdateTaskAsync.
            get { return _inputSurface; }
        }
        
        /// <summary>
        /// Keeps init, loop and teardown on one thread, the one the EGL context is made current on.
        /// </summary>
        private void CaptureTask(Surface outputSurface, int width, int height, bool tiltToCapture, int frameRate)
        {
            if (!InitCapture(outputSurface, width, height, tiltToCapture, frameRate))
            {
                // Releases what was made and lets StartTaskAsync return with the failure.
                _finished = true;
                FinishCapture();
                _initialized.Set();
                return;
            }
            _initialized.Set();
            CaptureLoop();
            // Reset after the loop, so any later wait on it blocks until it is set again.
            _initialized.Reset();
            FinishCapture();
        }
        
        /// <summary>
        /// Stores the parameters first because InitGLES reads _tiltToCapture and the SurfaceTexture
        /// uses _width and _height; each later step needs the one before it, and a false result
        /// leaves cleanup to CaptureTask.
        /// </summary>
        private bool InitCapture(Surface outputSurface, int width, int height, bool tiltToCapture, int frameRate)
        {
            _outputSurface = outputSurface;
            _width = width;
            _height = height;
            _tiltToCapture = tiltToCapture;
            // For example, frameRate 30 gives 33333 microseconds; 0 throws.
            _intervalUSec = (1000000L) / frameRate;

            if (!InitEGL())
            {
                _logger.Error("InitEGL fail");
                return false;
            }

            if (!InitDummySurface())
            {
                _logger.Error("InitDummySurface fail");
                return false;
            }

            if (!InitGLES())
            {
                _logger.Error("InitGLES fail");
                return false;
            }

            // The SurfaceTexture must be created after InitGLES, because it consumes _textureId;
            // its buffer size sets the capture resolution.
            _inputTexture = new SurfaceTexture(_textureId);
            _inputTexture.SetDefaultBufferSize(_width, _height);
            _inputSurface = new Surface(_inputTexture);
            _inputTexture.FrameAvailable += OnFrameAvailable;

            int[] surfaceAttribs = { EGL14.EglNone };
            
            // Success is judged by EglGetError rather than by the returned handle.
            _outputEGLSurface = EGL14.EglCreateWindowSurface(_eglDisplay, _eglConfig, _outputSurface, surfaceAttribs, 0);
            int err = EGL14.EglGetError();
            if (err != EGL14.EglSuccess)
            {
                _logger.Error("EglCreateWindowSurface error={0:x}", err);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each pass checks for finish, applies a pending surface update, waits while the encoder
        /// lags, draws a frame if one has arrived and then sleeps to hold the frame interval.
        /// </summary>
        private void CaptureLoop()
        {
            _logger.Debug("ScreenCapture loop is beginning");
            long nextNSec = JavaSystem.NanoTime();
            // Empty history: indices 1 and 2 at 0 cannot exceed an encoded time of 0, so the first
            // frames are never held back.
            _encodedFrameTimeUSec = 0;
            _lastCaptureFrameTimesUSec[2] = 0;
            _lastCaptureFrameTimesUSec[1] = 0;
            _lastCaptureFrameTimesUSec[0] = nextNSec / 1000L;
            while (true)
            {
                if (_finished)
                {
                    _logger.Debug("ScreenCapture loop is finished");
                    // Ends any UpdateTaskAsync still waiting before the loop exits.
                    _surfaceUpdated.Set();
                    break;
                }

                // Rebuilds the SurfaceTexture and Surface on the same texture with the stored
                // size, recreates the window surface for the stored output Surface and rebuilds
                // the rotation, then signals the waiter; callers get a new InputSurface.
                if (_requestSurfaceUpdate )
                {
                    _logger.Debug("Surface Updating in ScreenCapture loop");
                    _inputSurface.Release();
                    _inputTexture.Release();

                    _inputTexture = new SurfaceTexture(_textureId);
                    _inputTexture.SetDefaultBufferSize(_width, _height);
                    _inputSurface = new Surface(_inputTexture);
                    _inputTexture.FrameAvailable += OnFrameAvailable;

                    if (_outputEGLSurface != EGL14.EglNoSurface)
                    {
                        if (!EGL14.EglDestroySurface(_eglDisplay, _outputEGLSurface))
                        {
                            int err = EGL14.EglGetError();
                            _logger.Error("EglDestroySurface to destroy _outputEGLSurface error={0:x}", err);
                        }
                    }

                    int[] surfaceAttribs = { EGL14.EglNone };
                    _outputEGLSurface = EGL14.EglCreateWindowSurface(_eglDisplay, _eglConfig, _outputSurface, surfaceAttribs, 0);
                    int createError = EGL14.EglGetError();
                    if (createError != EGL14.EglSuccess)
                    {
                        // A failed create is only logged and the loop carries on.
                        _logger.Error("EglCreateWindowSurface by Update error={0:x}", createError);
                    }
                    Matrix.SetIdentityM(_mvpMatrix, 0);
                    if (_tiltToCapture)
                    {
                        Matrix.RotateM(_mvpMatrix, 0, ROTATION_ANGLE_IN_DEGREE, 0.0f, 0.0f, 1.0f);
                    }
                    _requestSurfaceUpdate = false;
                    _surfaceUpdated.Set();
                    
                    // Pauses 100 ms, then clears the timing history as at loop start so the
                    // encoder throttle starts over.
                    TimeUnit.Milliseconds.Sleep(100L);

                    _encodedFrameTimeUSec = 0;
                    _lastCaptureFrameTimesUSec[2] = 0;
                    _lastCaptureFrameTimesUSec[1] = 0;
                    continue;
                }

                // Microseconds from the monotonic clock, the same unit as the history.
                long currentUSec = JavaSystem.NanoTime() / 1000L;
                // Waits 5 ms while the second and third newest captures are both newer than the
                // last encoded time, i.e. three drawn frames ahead of the encoder. With history
                // 300/200/100 and encoded 150, 100 is not newer, so it draws; with encoded 50 it
                // waits.
                if( (_lastCaptureFrameTimesUSec[1]>_encodedFrameTimeUSec) &&
                    (_lastCaptureFrameTimesUSec[2] > _encodedFrameTimeUSec) )
                {
                    TimeUnit.Milliseconds.Sleep(5L);
                    continue;
                }

                // Shifts the history, latches the newest image into the texture, reads its
                // transform and draws.
                if (_frameAvailable)
                {
                    _lastCaptureFrameTimesUSec[2] = _lastCaptureFrameTimesUSec[1];
                    _lastCaptureFrameTimesUSec[1] = _lastCaptureFrameTimesUSec[0];
                    _lastCaptureFrameTimesUSec[0] = currentUSec;
                    _inputTexture.UpdateTexImage();
                    _inputTexture.GetTransformMatrix(_texMatrix);
                    DrawWithInputTexture();
                }

                // bias is how late this pass is against the scheduled time nextNSec. Under two
                // intervals the schedule advances one interval and the thread sleeps the rest: at
                // 30 fps (33,333,000 ns) a bias of 5 ms sleeps about 28.3 ms, and a bias between
                // one and two intervals sleeps not at all. Two intervals or more, e.g. 70 ms,
                // resets the schedule to now.
                long intervalNsec = _intervalUSec * 1000;
                long currentNSec = JavaSystem.NanoTime();
                // When the clock reads earlier than nextNSec, the second form gives long.MaxValue
                // minus the gap, far above two intervals, so the schedule resets to now.
                long bias = (currentNSec >= nextNSec) ? currentNSec - nextNSec : long.MaxValue - nextNSec + currentNSec;
                if (bias < (intervalNsec * 2))
                {
                    nextNSec = nextNSec + intervalNsec;
                    long sleepNSec = intervalNsec - bias;
                    if (sleepNSec > 0)
                    {
                        TimeUnit.Nanoseconds.Sleep(sleepNSec);
                    }
                }
                else
                {
                    nextNSec = currentNSec;
                }
            }
        }

        /// <summary>
        /// Runs after a full or partial init, so each resource is checked before release. GL
        /// objects go first; then the context is unbound before the surfaces, context and display
        /// are destroyed; the Android surfaces come last, including the caller's output Surface.
        /// </summary>
        private void FinishCapture()
        {
            _frameAvailable = false;

            if (_program > 0)
            {
                GLES20.GlDeleteProgram(_program);
                _program = 0;
            }
            if (_textureId != 0)
            {
                GLES20.GlDeleteTextures(1, new int[] { _textureId }, 0);
                _textureId = 0;
            }
            // If unbinding fails, the EGL surfaces stay, but the context and display below are
            // still destroyed.
            if (EGL14.EglMakeCurrent(_eglDisplay, EGL14.EglNoSurface, EGL14.EglNoSurface, EGL14.EglNoContext))
            {
                if( _outputEGLSurface != EGL14.EglNoSurface)
                {
                    if (!EGL14.EglDestroySurface(_eglDisplay, _outputEGLSurface))
                    {
                        int err = EGL14.EglGetError();
                        _logger.Error("EglDestroySurface to destroy _outputEGLSurface error={0:x}", err);
                    }
                    _outputEGLSurface = EGL14.EglNoSurface;
                }

                if (_dummyEGLSurface != EGL14.EglNoSurface)
                {
                    if (!EGL14.EglDestroySurface(_eglDisplay, _dummyEGLSurface))
                    {
                        int err = EGL14.EglGetError();
                        _logger.Error("EglDestroySurface to destroy _dummyEGLSurface error={0:x}", err);
                    }
                    _dummyEGLSurface = EGL14.EglNoSurface;
                }
            }
            else
            {
                int err = EGL14.EglGetError();
                _logger.Error("EglMakeCurrent error={0:x}", err);
            }

            if (_eglContext != EGL14.EglNoContext)
            {
                EGL14.EglDestroyContext(_eglDisplay, _eglContext);
                _eglContext = EGL14.EglNoContext;
            }
            if (_eglDisplay != null && _eglDisplay != EGL14.EglNoDisplay)
            {
                EGL14.EglTerminate(_eglDisplay);
                _eglDisplay = EGL14.EglNoDisplay;
            }
             
            if (_outputSurface != null)
            {
                _outputSurface.Release();
                _outputSurface = null;
            }

            if (_inputSurface != null)
            {
                _inputSurface.Release();
                _inputSurface = null;
            }

            if (_inputTexture != null)
            {
                try
                {
                    // An error here is logged and ignored so the Release below still runs.
                    _inputTexture.ReleaseTexImage();
                }
                catch(System.Exception e)
                {
                    _logger.Error("ReleaseTexImage Error ({0})", e.Message);
                    // Ignore error
                }
                _inputTexture.Release();
                _inputTexture = null;
            }
        }

        /// <summary>
        /// Only raises a flag; the image is latched by UpdateTexImage in the capture loop.
        /// </summary>
        public void OnFrameAvailable(object sender, SurfaceTexture.FrameAvailableEventArgs e)
        {
            _frameAvailable = true;
        }

        /// <summary>
        /// Draws into the output window surface, then makes the dummy pbuffer current again and
        /// clears and flushes it, so the output surface is not current between frames. A failed
        /// MakeCurrent skips the rest.
        /// </summary>
        private void DrawWithInputTexture()
        {
            if (!MakeCurrent(_outputEGLSurface))
            {
                if(!_finished) _logger.Error("MakeCurrent output screen fail");
                return;
            }

            DrawBuffer();

            if (_dummyEGLSurface != EGL14.EglNoSurface)
            { 
                if (!MakeCurrent(_dummyEGLSurface))
                {
                    if (!_finished) _logger.Error("MakeCurrent dummy EGLSurface fail");
                    return;
                }

                GLES20.GlClear(GLES20.GlColorBufferBit);
                GLES20.GlFlush();
            }
        }

        /// <summary>
        /// Uploads both matrices on every frame, since _texMatrix changes per frame and _mvpMatrix
        /// on surface updates; draws the quad as a 4-vertex strip, unbinds texture and program,
        /// then swaps to push the frame to the output Surface.
        /// </summary>
        private void DrawBuffer()
        {
            if (_program <= 0)
            {
                return;
            }

            GLES20.GlUseProgram(_program);

            GLES20.GlUniformMatrix4fv(_texMatrixLoc, 1, false, _texMatrix, 0);
            GLES20.GlUniformMatrix4fv(_mvpMatrixLoc, 1, false, _mvpMatrix, 0);

            GLES20.GlActiveTexture(GLES20.GlTexture0);
            GLES20.GlBindTexture(GLES20.GlTextureExternalOes, _textureId);

            GLES20.GlDrawArrays(GLES20.GlTriangleStrip, 0, VERTEX_NUM);

            GLES20.GlBindTexture(GLES20.GlTextureExternalOes, GLES20.GlNone);
            GLES20.GlUseProgram(GLES20.GlNone);

            if (!EGL14.EglSwapBuffers(_eglDisplay, _outputEGLSurface))
            {
                if (!_finished) _logger.Error("SwapBuffers error=0x{0:x}", EGL14.EglGetError());
                return;
            }
        }

        /// <summary>
        /// Binds target for both drawing and reading with the shared context and sizes the viewport
        /// to it; a failed size query gives 0 for that side. The same array is reused, the height
        /// query overwriting size[0].
        /// </summary>
        private bool MakeCurrent(EGLSurface target)
        {
            if (!EGL14.EglMakeCurrent(_eglDisplay, target, target, _eglContext))
            {
                if (!_finished) _logger.Error("MakeCurrent error=0x{0:x}", EGL14.EglGetError());
                return false;
            }

            int[] size = new int[2];
            bool queried = EGL14.EglQuerySurface(_eglDisplay, target, EGL14.EglWidth, size, 0);
            int width = queried ? size[0] : 0;
            queried = EGL14.EglQuerySurface(_eglDisplay, target, EGL14.EglHeight, size, 0);
            int height = queried ? size[0] : 0;
            GLES20.GlViewport(0, 0, width, height);
            return true;
        }
    }
}
