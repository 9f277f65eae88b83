// Stands in for Android (Mono.Android and the Support v4 library): activities, fragments, the action
// bar and dialogs. The console phone (Host) runs their lifecycle and answers their dialogs.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Theme { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    public class Application : Context
    {
        public static Context Context
        {
            get { return Host.Current.ApplicationContext; }
        }
    }

    public class Activity : Context
    {
        readonly Host _host = Host.Current;
        View _content;

        public Activity()
        {
            Window = new Window();
            ActionBar = new ActionBar();
            PackageManager = new PackageManager();
            FragmentManager = new FragmentManager(this);
        }

        public Intent Intent { get; internal set; }
        public Window Window { get; private set; }
        public ActionBar ActionBar { get; private set; }
        public PackageManager PackageManager { get; private set; }
        public FragmentManager FragmentManager { get; private set; }

        internal View Content
        {
            get { return _content; }
        }

        internal Result ResultCode { get; private set; }
        internal Intent ResultData { get; private set; }

        public string PackageName
        {
            get { return Host.Current.PackageName; }
        }

        public Context BaseContext
        {
            // Returns the activity itself in this stub, unlike Android, where BaseContext is the
            // context that the activity wraps.
            get { return this; }
        }

        public LayoutInflater LayoutInflater
        {
            get { return new LayoutInflater(this); }
        }

        public View CurrentFocus
        {
            get { return Host.Current.Focus; }
        }

        public void SetContentView(int layoutResID)
        {
            _content = LayoutInflater.Inflate(layoutResID, null);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return _content == null ? null : _content.FindViewById<T>(id);
        }

        /// <summary>
        /// Always returns true and changes nothing in this stub, while Android turns the requested
        /// feature on for the window.
        /// </summary>
        public bool RequestWindowFeature(WindowFeatures featureId)
        {
            return true;
        }

        public void RunOnUiThread(Action action)
        {
            _host.Post(action);
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            _host.Start(this, intent, requestCode);
        }

        public void SetResult(Result resultCode)
        {
            SetResult(resultCode, null);
        }

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public void Finish()
        {
            _host.Finish(this);
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
        }

        internal void Create()
        {
            // OnCreate always gets a null bundle in this stub, unlike Android, which passes the
            // saved state when an activity is re-created.
            OnCreate(null);
        }

        internal void Resume()
        {
            OnResume();
        }

        internal void Pause()
        {
            OnPause();
        }

        internal void Destroy()
        {
            OnDestroy();
            if (_content != null)
                foreach (var pager in _content.All.OfType<Android.Support.V4.View.ViewPager>())
                    pager.DestroyPages();
        }

        internal void Result(int requestCode, Result resultCode, Intent data)
        {
            OnActivityResult(requestCode, resultCode, data);
        }
    }

    public enum ActionBarNavigationMode
    {
        Standard = 0,
        Tabs = 2,
    }

    public class ActionBar
    {
        internal readonly List<Tab> Tabs = new List<Tab>();

        public ActionBarNavigationMode NavigationMode { get; set; }
        public int SelectedNavigationIndex { get; private set; }

        /// <summary>
        /// Does nothing in this stub, while Android makes the home button clickable or not.
        /// </summary>
        public void SetHomeButtonEnabled(bool enabled)
        {
        }

        public Tab NewTab()
        {
            return new Tab();
        }

        public void AddTab(Tab tab)
        {
            Tabs.Add(tab);
            if (Tabs.Count == 1)
                tab.Select();
        }

        public void SetSelectedNavigationItem(int position)
        {
            if (position == SelectedNavigationIndex)
                return;
            SelectedNavigationIndex = position;
            Tabs[position].Select();
        }

        public class Tab
        {
            public string Text { get; private set; }

            public event EventHandler<TabEventArgs> TabSelected;

            public Tab SetText(string text)
            {
                Text = text;
                return this;
            }

            internal void Select()
            {
                if (TabSelected != null)
                    TabSelected(this, new TabEventArgs());
            }
        }

        public class TabEventArgs : EventArgs
        {
        }
    }

    public class Dialog
    {
        internal string Title;
        internal string Message;
        internal View View;
        internal string[] Items;
        internal int CheckedItem = -1;
        internal EventHandler<DialogClickEventArgs> ItemClick;
        internal readonly SortedDictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>> Buttons =
            new SortedDictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();
        internal bool Cancelable = true;

        public void SetTitle(string title)
        {
            Title = title;
        }

        public void SetCancelable(bool flag)
        {
            Cancelable = flag;
        }

        public void Show()
        {
            Host.Current.ShowDialog(this);
        }

        public event EventHandler CancelEvent;

        public void Dismiss()
        {
            Host.Current.DismissDialog(this);
        }

        // Back or a touch outside a cancelable dialog
        internal void Cancel()
        {
            Dismiss();
            if (CancelEvent != null)
                CancelEvent(this, EventArgs.Empty);
        }
    }

    public class AlertDialog : Dialog
    {
        public void SetMessage(string message)
        {
            Message = message;
        }

        public class Builder
        {
            readonly AlertDialog _dialog = new AlertDialog();

            /// <summary>
            /// The context is ignored in this stub, while Android uses it for the dialog's theme.
            /// </summary>
            public Builder(Context context)
            {
            }

            public Builder SetTitle(string title)
            {
                _dialog.Title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                _dialog.Message = message;
                return this;
            }

            public Builder SetView(View view)
            {
                _dialog.View = view;
                return this;
            }

            // Kept in Android's order: negative, neutral, positive
            Builder SetButton(int order, string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.Buttons[order] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler);
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                return SetButton(0, text, handler);
            }

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                return SetButton(1, text, handler);
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                return SetButton(2, text, handler);
            }

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.Items = items;
                _dialog.ItemClick = handler;
                return this;
            }

            public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler)
            {
                SetItems(items, handler);
                _dialog.CheckedItem = checkedItem;
                return this;
            }

            public AlertDialog Create()
            {
                // Returns the same dialog on every call in this stub, unlike Android, which builds
                // a new AlertDialog on each create().
                return _dialog;
            }

            public AlertDialog Show()
            {
                _dialog.Show();
                return _dialog;
            }
        }
    }

    public enum ProgressDialogStyle
    {
        Spinner = 0,
        Horizontal = 1,
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context)
        {
        }

        public bool Indeterminate { get; set; }
        public int Max { get; set; }
        public int Progress { get; set; }
        internal ProgressDialogStyle Style { get; private set; }

        public void SetProgressStyle(ProgressDialogStyle style)
        {
            Style = style;
        }

        public void IncrementProgressBy(int diff)
        {
            Progress += diff;
        }

        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate)
        {
            var dialog = new ProgressDialog(context) { Title = title, Message = message, Indeterminate = indeterminate, Cancelable = false };
            dialog.Show();
            return dialog;
        }
    }

    public class DialogFragment
    {
        Dialog _dialog;

        public DialogFragment()
        {
            ShowsDialog = true;
        }

        public Activity Activity { get; private set; }
        public bool ShowsDialog { get; set; }

        public Resources Resources
        {
            get { return Activity.Resources; }
        }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            return new Dialog();
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public int Show(FragmentTransaction transaction, string tag)
        {
            Activity = transaction.Activity;
            // Runs OnCreate and shows the dialog at once and returns 0. In Android the transaction
            // commits asynchronously, the dialog appears later, and show returns the commit's
            // identifier.
            OnCreate(null);
            if (ShowsDialog)
                (_dialog = OnCreateDialog(null)).Show();
            return 0;
        }

        public void Dismiss()
        {
            if (_dialog != null)
                _dialog.Dismiss();
        }
    }

    public class FragmentManager
    {
        readonly Activity _activity;

        internal FragmentManager(Activity activity)
        {
            _activity = activity;
        }

        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction() { Activity = _activity };
        }
    }

    public class FragmentTransaction
    {
        internal Activity Activity;
    }
}

namespace Android.Support.V4.App
{
    public class FragmentActivity : Android.App.Activity
    {
        public FragmentActivity()
        {
            SupportFragmentManager = new FragmentManager();
        }

        public FragmentManager SupportFragmentManager { get; private set; }
    }

    public class FragmentManager
    {
    }

    public class Fragment
    {
        public FragmentActivity Activity { get; private set; }

        public virtual Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnDestroyView()
        {
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            Activity.StartActivityForResult(intent, requestCode);
        }

        internal Android.Views.View CreateView(FragmentActivity activity, ViewGroup container)
        {
            Activity = activity;
            return OnCreateView(activity.LayoutInflater, container, null);
        }
    }

    public abstract class FragmentPagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        public FragmentPagerAdapter(FragmentManager fm)
        {
        }

        public abstract Fragment GetItem(int position);
    }
}
