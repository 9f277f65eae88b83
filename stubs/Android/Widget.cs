// Stands in for Android (Mono.Android and the Support v4 library): widgets, adapters and the view
// pager, each keeping its state and firing its events as Android does.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public class TextView : View
    {
        string _text = "";
        int _maxLength = int.MaxValue;

        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<TextChangedEventArgs> BeforeTextChanged;
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public string Text
        {
            get { return _text; }
            set { Replace(value); }
        }

        public int SelectionStart { get; private set; }
        public InputTypes InputType { get; set; }
        public float TextSize { get; set; }

        // A text set from a BeforeTextChanged listener takes the place of the one being set
        bool Replace(string text)
        {
            string before = _text;
            if (BeforeTextChanged != null)
                BeforeTextChanged(this, new TextChangedEventArgs());
            if (!ReferenceEquals(before, _text))
                return false;
            _text = text ?? "";
            SelectionStart = 0;
            if (TextChanged != null)
                TextChanged(this, new TextChangedEventArgs());
            if (AfterTextChanged != null)
                AfterTextChanged(this, new AfterTextChangedEventArgs());
            return true;
        }

        public void SetSelection(int index)
        {
            SelectionStart = index;
        }

        public void SetRawInputType(InputTypes type)
        {
            InputType = type;
        }

        /// <summary>
        /// This setter and the next three keep nothing, so text color, all caps, single line and
        /// select-on-focus have no effect here, unlike Android.
        /// </summary>
        public void SetTextColor(Color color)
        {
        }

        public void SetAllCaps(bool allCaps)
        {
        }

        public void SetSingleLine()
        {
        }

        public void SetSelectAllOnFocus(bool selectAllOnFocus)
        {
        }

        public void SetFilters(IInputFilter[] filters)
        {
            // Only length filters count here, as their smallest Max, and other filters are
            // dropped. Only Type and Key honor the limit, while the Text setter stores any length,
            // unlike Android, whose setText runs the filters.
            _maxLength = filters.OfType<InputFilterLengthFilter>().Select(f => f.Max).DefaultIfEmpty(int.MaxValue).Min();
        }

        internal void Type(string text)
        {
            text = text.Length > _maxLength ? text.Substring(0, _maxLength) : text;
            if (Replace(text))
                SelectionStart = text.Length;
        }

        internal void Key(int digit)
        {
            if (!PerformKey(Keycode.Num0 + digit) || _text.Length >= _maxLength)
                return;
            int at = Math.Min(SelectionStart, _text.Length);
            if (Replace(_text.Insert(at, digit.ToString())))
                SelectionStart = at + 1;
        }

        internal void Done()
        {
            if (EditorAction != null)
                EditorAction(this, new EditorActionEventArgs() { ActionId = ImeAction.Done });
        }

        public class EditorActionEventArgs : EventArgs
        {
            public ImeAction ActionId { get; set; }
            public KeyEvent Event { get; set; }
            public bool Handled { get; set; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public class ItemClickEventArgs : EventArgs
        {
            public View View { get; set; }
            public int Position { get; set; }
        }
    }

    // Asks its adapter for every row at the next layout pass after the adapter is set or its data changes
    public class ListView : AdapterView
    {
        BaseAdapter _adapter;
        bool _layoutRequested;

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public BaseAdapter Adapter
        {
            get { return _adapter; }
            set
            {
                if (_adapter != null)
                    _adapter.Changed -= RequestLayout;
                _adapter = value;
                if (_adapter != null)
                    _adapter.Changed += RequestLayout;
                RequestLayout();
            }
        }

        void RequestLayout()
        {
            if (_layoutRequested)
                return;
            _layoutRequested = true;
            Host.Current.Enqueue(Layout);
        }

        internal void Layout()
        {
            if (!_layoutRequested)
                return;
            _layoutRequested = false;
            Views.Clear();
            // Builds every row at once and always passes a null convertView, unlike Android, which
            // creates only the visible rows and reuses old ones.
            for (int i = 0; _adapter != null && i < _adapter.Count; i++)
                Views.Add(_adapter.GetView(i, null, this));
        }

        internal void PerformItemClick(int position)
        {
            View row = Views[position];
            if (!row.PerformClick() && ItemClick != null)
                ItemClick(this, new ItemClickEventArgs() { View = row, Position = position });
        }
    }

    public abstract class BaseAdapter
    {
        internal event Action Changed;

        public abstract int Count { get; }
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public void NotifyDataSetChanged()
        {
            if (Changed != null)
                Changed();
        }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    public class ArrayAdapter<T> : BaseAdapter<T>
    {
        readonly Context _context;
        readonly int _resource;
        readonly List<T> _items = new List<T>();

        public ArrayAdapter(Context context, int textViewResourceId)
        {
            _context = context;
            _resource = textViewResourceId;
        }

        public override int Count
        {
            get { return _items.Count; }
        }

        public override T this[int position]
        {
            get { return _items[position]; }
        }

        public void Add(T item)
        {
            _items.Add(item);
            NotifyDataSetChanged();
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = (TextView)new LayoutInflater(_context).Inflate(_resource, parent, false);
            view.Text = _items[position].ToString();
            return view;
        }
    }
}

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter
    {
        public abstract int Count { get; }
    }

    // Creates its pages' views from a FragmentPagerAdapter; the screen shows the current one
    public class ViewPager : ViewGroup
    {
        PagerAdapter _adapter;

        public ViewPager(Context context) : base(context)
        {
        }

        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected ViewPager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        public int CurrentItem { get; private set; }

        internal override IEnumerable<Android.Views.View> Shown
        {
            get { return Views.Skip(CurrentItem).Take(1); }
        }

        public PagerAdapter Adapter
        {
            get { return _adapter; }
            set
            {
                DestroyPages();
                _adapter = value;
                CurrentItem = 0;
                // Creates every page at once and fails for a null adapter or one that is not a
                // FragmentPagerAdapter, unlike Android, which accepts a null adapter and keeps
                // only the current page and its neighbors.
                var pages = (FragmentPagerAdapter)_adapter;
                for (int i = 0; i < pages.Count; i++)
                    Views.Add(pages.GetItem(i).CreateView((FragmentActivity)Context, this));
            }
        }

        internal void DestroyPages()
        {
            for (int i = 0; _adapter != null && i < Views.Count; i++)
                ((FragmentPagerAdapter)_adapter).GetItem(i).OnDestroyView();
            Views.Clear();
        }

        public void SetCurrentItem(int item, bool smoothScroll)
        {
            // An out-of-range item is ignored and smoothScroll is unused, unlike Android, which
            // clamps the item into range.
            if (item == CurrentItem || item < 0 || item >= Views.Count)
                return;
            CurrentItem = item;
            if (PageSelected != null)
                PageSelected(this, new PageSelectedEventArgs() { Position = item });
        }

        public virtual bool OnInterceptTouchEvent(MotionEvent e)
        {
            return true;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            SetCurrentItem(CurrentItem + e.Direction, true);
            return true;
        }

        public class PageSelectedEventArgs : EventArgs
        {
            public int Position { get; set; }
        }
    }
}
