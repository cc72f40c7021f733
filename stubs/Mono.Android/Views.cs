// Stand-in for Android.Views, Android.Widget, Android.Graphics and AndroidX views: a plain view tree with the properties the app sets.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.Views
{
    public enum WindowFeatures
    {
        ActionBar = 8,
    }

    [Flags]
    public enum GravityFlags
    {
        Left = 3,
        Right = 5,
        CenterVertical = 16,
    }

    public enum ImportantForAccessibility
    {
        No = 2,
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Cancel = 3,
    }

    public enum SurfaceOrientation
    {
        Rotation0 = 0,
    }

    [Flags]
    public enum DisplayFlags
    {
    }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEvent(MotionEventActions action) { Action = action; }
        public MotionEventActions Action { get; }
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }

        public Context Context { get; }
        public Content.Res.Resources Resources => Context.Resources;
        public Graphics.Drawables.Drawable Background { get; set; }
        public string ContentDescription { get; set; }
        public ImportantForAccessibility ImportantForAccessibility { get; set; }
        public bool Focusable { get; set; } = true;
        public bool FocusableInTouchMode { get; set; }
        public bool Enabled { get; set; } = true;
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public ViewGroup Parent { get; internal set; }

        public event EventHandler<TouchEventArgs> Touch;

        public void SetBackgroundColor(Graphics.Color color) => Background = new Graphics.Drawables.ColorDrawable(color);

        /// <summary>
        /// Padding is dropped here, while Android stores it and lays out the content inside it.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom)
        {
        }

        /// <summary>Runs the action on the main loop.</summary>
        public bool Post(Action action)
        {
            App.Application.MainLoop.Post(action);
            return true;
        }

        /// <summary>Delivers a touch to the Touch handlers (what a finger would do).</summary>
        public bool DispatchTouchEvent(MotionEvent e)
        {
            var args = new TouchEventArgs(true, e);
            Touch?.Invoke(this, args);
            return args.Handled;
        }

        protected virtual void OnDraw(Graphics.Canvas canvas)
        {
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public void AddView(View child)
        {
            // A child that already has a parent is moved here, where Android's addView throws
            // IllegalStateException.
            child.Parent?.RemoveView(child);
            _children.Add(child);
            child.Parent = this;
        }

        public void RemoveView(View child)
        {
            if (_children.Remove(child)) child.Parent = null;
        }

        public void RemoveAllViews()
        {
            foreach (var child in _children) child.Parent = null;
            _children.Clear();
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;

            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public LayoutParams(LayoutParams source) : this(source.Width, source.Height) { }
            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    public class Display : Java.Lang.Object
    {
        /// <summary>
        /// Always Rotation0 here, whatever the screen's width and height.
        /// </summary>
        public SurfaceOrientation Rotation => SurfaceOrientation.Rotation0;

        public void GetRealMetrics(Util.DisplayMetrics outMetrics)
        {
            var screen = App.Application.Context.Resources.DisplayMetrics;
            outMetrics.WidthPixels = screen.WidthPixels;
            outMetrics.HeightPixels = screen.HeightPixels;
            outMetrics.Density = screen.Density;
            outMetrics.ScaledDensity = screen.ScaledDensity;
        }
    }

    public interface IWindowManager : Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    internal class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }
}

namespace Android.Views.InputMethods
{
    public class InputMethodManager : Java.Lang.Object
    {
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public string Text { get; set; } = string.Empty;
        public GravityFlags Gravity { get; set; }
        public float TextSize { get; private set; } = 14;
        /// <summary>
        /// The color is dropped here, while Android's TextView applies it to the text.
        /// </summary>
        public void SetTextColor(Graphics.Color color)
        {
        }
        /// <summary>
        /// The unit is ignored here and the number is stored as is, while Android converts it into
        /// pixels by the unit.
        /// </summary>
        public void SetTextSize(Util.ComplexUnitType unit, float size) => TextSize = size;
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class Switch : Button
    {
        public Switch(Context context) : base(context) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    /// <summary>
    /// Children can be added directly here, where Android's ListView, an AdapterView, throws
    /// UnsupportedOperationException on addView.
    /// </summary>
    public class ListView : ViewGroup
    {
        public ListView(Context context) : base(context) { }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public byte A { get; set; }
        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }

    public class Canvas : Java.Lang.Object
    {
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity
    {
    }
}

namespace AndroidX.DrawerLayout.Widget
{
    public class DrawerLayout : Android.Views.ViewGroup
    {
        public DrawerLayout(Context context) : base(context) { }

        public new class LayoutParams : Android.Views.ViewGroup.LayoutParams
        {
            public LayoutParams(Android.Views.ViewGroup.LayoutParams source) : base(source) { }
            public int Gravity { get; set; }
        }
    }
}
