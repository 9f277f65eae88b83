// Stands in for the Android OS and the phone's screen and touch: starts the app's launcher activity,
// runs the activity lifecycle on one UI thread, takes typed commands and prints what the screen shows.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Support.V4.View;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace Android.App
{
    public class Host
    {
        class Started
        {
            public Activity Activity;
            public Activity Caller;
            public int RequestCode;
        }

        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        readonly Thread _uiThread;
        readonly List<Started> _activities = new List<Started>();
        readonly List<Dialog> _dialogs = new List<Dialog>();
        readonly List<string> _notes = new List<string>();

        public static Host Current { get; private set; }

        internal Assembly App { get; private set; }
        internal Resources Resources { get; private set; }
        internal string PackageName { get; private set; }
        internal string VersionName { get; private set; }
        internal Context ApplicationContext { get; private set; }
        internal InputMethodManager InputMethods { get; private set; }
        internal View Focus { get; set; }

        public bool Finished { get; private set; }

        public Host(Assembly app)
        {
            Current = this;
            App = app;
            string folder = AppContext.BaseDirectory;
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var manifest = XDocument.Load(System.IO.Path.Combine(folder, "Properties", "AndroidManifest.xml")).Root;
            PackageName = (string)manifest.Attribute("package");
            VersionName = (string)manifest.Attribute(android + "versionName");
            string width = Environment.GetEnvironmentVariable("SCREEN_SMALLEST_WIDTH_DP");
            Resources = new Resources(app.GetTypes().First(t => t.Name == "Resource" && !t.IsNested),
                                      System.IO.Path.Combine(folder, "Resources"), string.IsNullOrEmpty(width) ? 360 : int.Parse(width));
            ApplicationContext = new Application();
            InputMethods = new InputMethodManager();
            Directory.CreateDirectory(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Documents"));

            _uiThread = new Thread(() =>
            {
                foreach (var action in _queue.GetConsumingEnumerable())
                    action();
            }) { IsBackground = true, Name = "UI" };
            _uiThread.Start();

            var launcher = app.GetTypes().First(t => t.GetCustomAttributes<ActivityAttribute>().Any(a => a.MainLauncher));
            Send(() => Launch(new Started() { Activity = (Activity)Activator.CreateInstance(launcher) }));
        }

        public static void Main(Assembly app)
        {
            var host = new Host(app);
            Console.WriteLine(host.Screen());
            string line;
            while (!host.Finished && (line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                    continue;
                if (Console.IsInputRedirected)
                    Console.WriteLine("> " + line);
                Console.WriteLine(host.Run(line));
            }
            if (!host.Finished)
                host.Run("quit");
            Environment.Exit(0);
        }

        Activity Top
        {
            get { return _activities.Last().Activity; }
        }

        Dialog TopDialog
        {
            get { lock (_dialogs) return _dialogs.LastOrDefault(); }
        }

        // Work for the UI thread, run at once when already on it
        internal void Post(Action action)
        {
            if (Thread.CurrentThread == _uiThread)
                Run(action);
            else
                Enqueue(action);
        }

        internal void Enqueue(Action action)
        {
            lock (_queue)
            {
                if (!_queue.IsAddingCompleted)
                    _queue.Add(() => Run(action));
            }
        }

        void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                lock (_notes)
                    _notes.Add("error: " + (e is ArgumentException ? e.Message : e.ToString()));
            }
        }

        void Send(Action action)
        {
            var done = new ManualResetEventSlim();
            Enqueue(() =>
            {
                try
                {
                    action();
                }
                finally
                {
                    done.Set();
                }
            });
            if (!_queue.IsAddingCompleted)
                done.Wait();
        }

        void Launch(Started started)
        {
            _activities.Add(started);
            started.Activity.Create();
            started.Activity.Resume();
        }

        internal void Start(Activity caller, Intent intent, int requestCode)
        {
            Enqueue(() =>
            {
                caller.Pause();
                // An intent without a component class is not resolved to another app as Android
                // would do: it is printed as a note, and the caller gets Canceled at once.
                if (intent.Component != null)
                {
                    var activity = (Activity)Activator.CreateInstance(intent.Component);
                    activity.Intent = intent;
                    Launch(new Started() { Activity = activity, Caller = caller, RequestCode = requestCode });
                    return;
                }
                lock (_notes)
                    _notes.Add("intent: " + intent);
                caller.Result(requestCode, Result.Canceled, null);
                caller.Resume();
            });
        }

        internal void Finish(Activity activity)
        {
            Enqueue(() =>
            {
                var started = _activities.FirstOrDefault(s => s.Activity == activity);
                if (started == null)
                    return;
                activity.Pause();
                activity.Destroy();
                _activities.Remove(started);
                if (started.Caller != null)
                {
                    started.Caller.Result(started.RequestCode, activity.ResultCode, activity.ResultData);
                    started.Caller.Resume();
                }
                // Finishing the last activity ends the run, where Android would keep the process
                // alive.
                if (_activities.Count == 0)
                    Stop();
            });
        }

        void Stop()
        {
            Finished = true;
            lock (_queue)
                _queue.CompleteAdding();
        }

        internal void ShowDialog(Dialog dialog)
        {
            lock (_dialogs)
            {
                _dialogs.Remove(dialog);
                _dialogs.Add(dialog);
            }
        }

        internal void DismissDialog(Dialog dialog)
        {
            lock (_dialogs)
                _dialogs.Remove(dialog);
        }

        // One command, as design.md lists them; returns the screen after it
        public string Run(string command)
        {
            string[] words = command.Trim().Split(' ');
            string rest = words.Length > 1 ? command.Trim().Substring(words[0].Length + 1) : "";
            switch (words[0])
            {
                case "wait":
                    double seconds;
                    if (double.TryParse(rest, out seconds))
                        Thread.Sleep((int)(seconds * 1000));
                    break;
                case "quit":
                    Send(() =>
                    {
                        for (int i = _activities.Count - 1; i >= 0; i--)
                        {
                            _activities[i].Activity.Pause();
                            _activities[i].Activity.Destroy();
                        }
                        _activities.Clear();
                        Stop();
                    });
                    break;
                default:
                    Send(() => Do(words, rest));
                    break;
            }
            return Screen();
        }

        // Layout passes still waiting run before the screen is used
        void Layout()
        {
            if (_activities.Count > 0 && Top.Content != null)
                foreach (var list in Top.Content.All.OfType<ListView>().ToList())
                    list.Layout();
        }

        void Do(string[] words, string rest)
        {
            Layout();
            string id = words.Length > 1 ? words[1] : null;
            string text = words.Length > 2 ? rest.Substring(id.Length + 1) : "";
            Dialog dialog = TopDialog;
            if (dialog == null && (words[0] == "press" || words[0] == "pick" || words[0] == "enter"))
                throw new ArgumentException("no dialog is open");
            switch (words[0])
            {
                case "show":
                    break;
                case "tap":
                case "hold":
                    View view = Find(id);
                    if (words.Length > 2)
                    {
                        int row = int.Parse(words[2]);
                        view = view.Children.ElementAt(row);
                        if (words[0] == "tap")
                            ((ListView)Find(id)).PerformItemClick(row);
                    }
                    else if (words[0] == "tap" && view.Enabled)
                        view.PerformClick();
                    if (words[0] == "hold")
                        view.PerformLongClick();
                    var edit = view.All.OfType<EditText>().FirstOrDefault();
                    if (words[0] == "tap" && edit != null)
                    {
                        edit.RequestFocus();
                        InputMethods.Shown = true;
                    }
                    break;
                case "type":
                    Edit(id).Type(text);
                    break;
                case "key":
                    var field = Edit(id);
                    foreach (char digit in text)
                        field.Key(digit - '0');
                    break;
                case "done":
                    Edit(id).Done();
                    break;
                case "tab":
                    Top.ActionBar.SetSelectedNavigationItem(int.Parse(id));
                    break;
                case "swipe":
                    var pager = Shown(Top.Content).OfType<ViewPager>().First();
                    var swipe = new MotionEvent() { Direction = id == "left" ? 1 : -1 };
                    if (pager.OnInterceptTouchEvent(swipe))
                        pager.OnTouchEvent(swipe);
                    break;
                case "press":
                    var button = dialog.Buttons.FirstOrDefault(b => b.Value.Key == rest);
                    if (button.Value.Key == null)
                        throw new ArgumentException("no button " + rest);
                    dialog.Dismiss();
                    if (button.Value.Value != null)
                        button.Value.Value(dialog, new DialogClickEventArgs(new[] { -2, -3, -1 }[button.Key]));
                    break;
                case "pick":
                    if (dialog.ItemClick == null)
                        throw new ArgumentException("no items in the dialog");
                    int which = int.Parse(id);
                    if (dialog.CheckedItem < 0)
                        dialog.Dismiss();
                    else
                        dialog.CheckedItem = which;
                    dialog.ItemClick(dialog, new DialogClickEventArgs(which));
                    break;
                case "enter":
                    dialog.View.All.OfType<TextView>().First().Type(rest);
                    break;
                // Android sends back through the activity's back handling; here, with no dialog
                // open, the top activity is simply finished, and a dialog that is not cancelable
                // ignores back.
                case "back":
                    if (dialog != null)
                    {
                        if (dialog.Cancelable)
                            dialog.Cancel();
                    }
                    else
                        Top.Finish();
                    break;
                // Swaps the screen's width and height and only calls OnConfigurationChanged, where
                // Android by default destroys and recreates the activity unless it declares that
                // it handles the change.
                case "rotate":
                    var metrics = Resources.DisplayMetrics;
                    int height = metrics.HeightPixels;
                    metrics.HeightPixels = metrics.WidthPixels;
                    metrics.WidthPixels = height;
                    Top.OnConfigurationChanged(Resources.Configuration);
                    break;
                case "pause":
                    Top.Pause();
                    break;
                case "resume":
                    Top.Resume();
                    break;
                default:
                    throw new ArgumentException("unknown command: " + words[0]);
            }
        }

        // The views a user can see: Gone and zero-height ones left out, only the pager's current page
        static IEnumerable<View> Shown(View view)
        {
            if (view == null || view.Visibility == ViewStates.Gone || view.LayoutParameters.Height == 0)
                return Enumerable.Empty<View>();
            return new[] { view }.Concat(view.Shown.SelectMany(Shown));
        }

        View Find(string id)
        {
            int value = Resources.IdOf("Id", id);
            var dialog = TopDialog;
            var view = Shown(dialog == null ? null : dialog.View).Concat(Shown(Top.Content)).FirstOrDefault(v => v.Id == value);
            if (view == null)
                throw new ArgumentException("no view " + id + " on the screen");
            return view;
        }

        TextView Edit(string id)
        {
            var edit = Focus as TextView;
            if (edit == null || edit.Id != Resources.IdOf("Id", id) || !Shown(Top.Content).Contains(edit))
            {
                edit = (TextView)Find(id);
                edit.RequestFocus();
            }
            InputMethods.Shown = true;
            return edit;
        }

        public string Screen()
        {
            var screen = new StringBuilder();
            Send(() => Print(screen));
            if (Finished)
                screen.AppendLine("(closed)");
            return screen.ToString();
        }

        void Print(StringBuilder screen)
        {
            Layout();
            if (_activities.Count > 0)
            {
                screen.AppendLine("== " + Top.GetType().Name);
                var tabs = Top.ActionBar.Tabs;
                if (tabs.Count > 0)
                    screen.AppendLine("tabs: " + string.Join(" | ", tabs.Select((t, i) => i == Top.ActionBar.SelectedNavigationIndex ? "[" + t.Text + "]" : t.Text)));
                Print(Top.Content, screen, "");
                if ((Top.Window.Flags & WindowManagerFlags.KeepScreenOn) != 0)
                    screen.AppendLine("(screen kept on)");
            }
            var dialog = TopDialog;
            if (dialog != null)
            {
                screen.AppendLine("-- dialog: " + dialog.Title);
                if (dialog.Message != null)
                    screen.AppendLine("   " + dialog.Message.Replace("\n", "\n   "));
                for (int i = 0; dialog.Items != null && i < dialog.Items.Length; i++)
                    screen.AppendLine("   " + i + ") " + dialog.Items[i] + (i == dialog.CheckedItem ? " (*)" : ""));
                if (dialog.View != null)
                    screen.AppendLine("   field: " + dialog.View.All.OfType<TextView>().First().Text);
                var progress = dialog as ProgressDialog;
                if (progress != null && progress.Style == ProgressDialogStyle.Horizontal)
                    screen.AppendLine("   progress: " + progress.Progress + "/" + progress.Max);
                if (dialog.Buttons.Count > 0)
                    screen.AppendLine("   " + string.Join(" ", dialog.Buttons.Values.Select(b => "[" + b.Key + "]")));
            }
            lock (_notes)
            {
                foreach (var note in _notes)
                    screen.AppendLine(note);
                _notes.Clear();
            }
        }

        void Print(View view, StringBuilder screen, string indent)
        {
            if (view == null || view.Visibility == ViewStates.Gone || view.LayoutParameters.Height == 0)
                return;
            string name = view.Id == 0 ? "" : Resources.NameOf("Id", view.Id);
            var list = view as ListView;
            var text = view as TextView;
            if (list != null)
            {
                screen.AppendLine(indent + name + ":");
                int row = 0;
                foreach (var child in list.Children)
                {
                    string line = string.Join(" | ", Shown(child).OfType<TextView>().Select(t => t.Text));
                    if (line.Length > 0)
                        screen.AppendLine(indent + "  " + row + ") " + line.Replace("\n", "\n" + indent + "     "));
                    row++;
                }
            }
            else if (text != null)
            {
                if (name.Length > 0 || text.Text.Length > 0)
                    screen.AppendLine(indent + name + ": " + text.Text + (view.Enabled ? "" : " (disabled)"));
            }
            else if (!(view is ViewGroup))
            {
                var canvas = new Canvas();
                view.Draw(canvas);
                screen.AppendLine(indent + view.GetType().Name + ": " + string.Join(" | ", canvas.Texts));
            }
            else
            {
                foreach (var child in view.Shown)
                    Print(child, screen, indent);
            }
        }
    }
}
