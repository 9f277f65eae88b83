// Stands in for Android (Mono.Android): views, layout inflation, windows, input methods and text
// types. Views keep their state and fire their events when the console phone (Host) acts on them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views.InputMethods;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public enum SoftInput
    {
        AdjustPan = 32,
    }

    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 128,
    }

    public enum WindowFeatures
    {
        IndeterminateProgress = 5,
    }

    public enum Keycode
    {
        Num0 = 7,
        Enter = 66,
    }

    public class KeyEvent
    {
        public Keycode KeyCode { get; set; }
    }

    public class MotionEvent
    {
        // +1 for a swipe to the left (next page), -1 to the right
        internal int Direction { get; set; }
    }

    public class Window
    {
        /// <summary>
        /// Ignores the mode, so the screen is never resized or panned for the keyboard.
        /// </summary>
        public void SetSoftInputMode(SoftInput mode)
        {
        }

        internal WindowManagerFlags Flags { get; private set; }

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
        {
            Flags = Flags & ~mask | flags & mask;
        }
    }

    public class GestureDetector
    {
        /// <summary>
        /// Keeps no listener, so no gesture is ever reported to it.
        /// </summary>
        public GestureDetector(IOnGestureListener listener)
        {
        }

        public interface IOnGestureListener
        {
            bool OnDown(MotionEvent e);
            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
            void OnLongPress(MotionEvent e);
            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
            void OnShowPress(MotionEvent e);
            bool OnSingleTapUp(MotionEvent e);
        }
    }

    public class View
    {
        public View(Context context)
        {
            Context = context;
            Enabled = true;
            LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
        }

        public View(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        protected View(IntPtr javaReference, JniHandleOwnership transfer) : this(Host.Current.ApplicationContext)
        {
        }

        public Context Context { get; private set; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; }
        public object Tag { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public Resources Resources
        {
            get { return Context.Resources; }
        }

        public int Width
        {
            // Android gives the measured width, which is 0 before layout; here it is the width set
            // in the layout, or else the screen's width in pixels.
            get { return LayoutParameters.Width > 0 ? LayoutParameters.Width : Resources.DisplayMetrics.WidthPixels; }
        }

        public object WindowToken
        {
            // The view itself, where Android gives the window's token, which is null while the
            // view is not attached.
            get { return this; }
        }

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<KeyEventArgs> KeyPress;

        internal virtual IEnumerable<View> Children
        {
            get { return Enumerable.Empty<View>(); }
        }

        // What the screen shows of the children
        internal virtual IEnumerable<View> Shown
        {
            get { return Children; }
        }

        internal IEnumerable<View> All
        {
            get { return new[] { this }.Concat(Children.SelectMany(c => c.All)); }
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)All.FirstOrDefault(v => v.Id == id);
        }

        public bool RequestFocus()
        {
            // Always succeeds, even for a view that cannot take focus, where Android returns
            // false.
            Host.Current.Focus = this;
            return true;
        }

        public void Invalidate()
        {
        }

        public virtual void SetBackgroundColor(Color color)
        {
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        internal void Draw(Canvas canvas)
        {
            OnDraw(canvas);
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            return false;
        }

        internal bool PerformClick()
        {
            if (Click == null)
                return false;
            Click(this, EventArgs.Empty);
            return true;
        }

        internal void PerformLongClick()
        {
            if (LongClick != null)
                LongClick(this, new LongClickEventArgs());
        }

        // A key press as the keyboard delivers it; true when no listener consumed it
        internal bool PerformKey(Keycode keyCode)
        {
            var e = new KeyEventArgs() { Handled = KeyPress != null, KeyCode = keyCode };
            if (KeyPress != null)
                KeyPress(this, e);
            return !e.Handled;
        }

        public class KeyEventArgs : EventArgs
        {
            public bool Handled { get; set; }
            public Keycode KeyCode { get; set; }
        }

        public class LongClickEventArgs : EventArgs
        {
            public bool Handled { get; set; }
        }
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Views = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        internal override IEnumerable<View> Children
        {
            get { return Views; }
        }

        public void AddView(View child)
        {
            Views.Add(child);
        }

        public class LayoutParams
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    // Inflates the app's Resources/layout files into the stand-in's views
    public class LayoutInflater
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        readonly Context _context;

        public LayoutInflater(Context context)
        {
            _context = context;
        }

        public View Inflate(int resource, ViewGroup root)
        {
            return Inflate(resource, root, root != null);
        }

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            View view = Create(XDocument.Load(_context.Resources.LayoutFile(resource)).Root);
            if (!attachToRoot)
                return view;
            root.AddView(view);
            return root;
        }

        /// <summary>
        /// Reads only the id, text, visibility and size attributes; every other attribute in the
        /// layout file is ignored.
        /// </summary>
        View Create(XElement element)
        {
            string name = element.Name.LocalName;
            Type type = name.Contains('.') ? Host.Current.App.GetType(name) : typeof(View).Assembly.GetType("Android.Widget." + name);
            var view = (View)type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) }).Invoke(new object[] { _context, null });

            string id = (string)element.Attribute(android + "id");
            if (id != null)
                view.Id = _context.Resources.IdOf("Id", id.Substring(id.IndexOf('/') + 1));
            if (view is Android.Widget.TextView)
                ((Android.Widget.TextView)view).Text = _context.Resources.Text((string)element.Attribute(android + "text")) ?? "";
            string visibility = (string)element.Attribute(android + "visibility");
            if (visibility != null)
                view.Visibility = (ViewStates)Enum.Parse(typeof(ViewStates), visibility, true);
            view.LayoutParameters = new ViewGroup.LayoutParams(Size((string)element.Attribute(android + "layout_width")),
                                                               Size((string)element.Attribute(android + "layout_height")));
            foreach (var child in element.Elements())
                ((ViewGroup)view).AddView(Create(child));
            return view;
        }

        /// <summary>
        /// Keeps only the leading digits, so "48dp" gives 48, with none of the dp-to-pixel
        /// conversion that Android makes.
        /// </summary>
        static int Size(string size)
        {
            switch (size)
            {
                case null:
                case "wrap_content":
                    return ViewGroup.LayoutParams.WrapContent;
                case "match_parent":
                case "fill_parent":
                    return ViewGroup.LayoutParams.MatchParent;
            }
            return int.Parse(new string(size.TakeWhile(char.IsDigit).ToArray()));
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Done = 6,
    }

    public enum HideSoftInputFlags
    {
        None = 0,
    }

    public class InputMethodManager
    {
        internal bool Shown { get; set; }

        public bool IsAcceptingText
        {
            get { return Shown && Host.Current.Focus is Android.Widget.EditText; }
        }

        public bool HideSoftInputFromWindow(object windowToken, HideSoftInputFlags flags)
        {
            Shown = false;
            return true;
        }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassNumber = 2,
        NumberVariationPassword = 16,
        NumberFlagDecimal = 8192,
    }

    public interface IInputFilter
    {
    }

    public class InputFilterLengthFilter : IInputFilter
    {
        public InputFilterLengthFilter(int max)
        {
            Max = max;
        }

        internal int Max { get; private set; }
    }

    public class TextChangedEventArgs : EventArgs
    {
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
    }
}

namespace Android.Text.Method
{
    public interface IKeyListener
    {
    }
}
