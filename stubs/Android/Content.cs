// Stands in for Android (Mono.Android): contexts, intents, shared preferences, resources and the
// small OS, runtime and util types the app calls, each in its plainest form.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Util;

namespace Android.Content
{
    public class Context
    {
        public const string InputMethodService = "input_method";

        public virtual Resources Resources
        {
            get { return Host.Current.Resources; }
        }

        /// <summary>
        /// Builds a new object on each call, with its own pending edits, and ignores mode, unlike
        /// Android, which hands every caller the same instance for a given name.
        /// </summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return new SharedPreferences(name);
        }

        public virtual object GetSystemService(string name)
        {
            // Any name other than input_method gives null here, unlike Android, which also returns
            // its other system services.
            return name == InputMethodService ? Host.Current.InputMethods : null;
        }
    }

    public enum FileCreationMode
    {
        Private = 0,
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        bool Commit();
    }

    // Kept in an XML file per name under the user's local data folder
    class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        static readonly object _lock = new object();
        readonly string _file;
        readonly Dictionary<string, string> _edits = new Dictionary<string, string>();

        public SharedPreferences(string name)
        {
            string data = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            _file = Path.Combine(data, Host.Current.PackageName, "shared_prefs", name + ".xml");
        }

        Dictionary<string, string> Load()
        {
            if (!File.Exists(_file))
                return new Dictionary<string, string>();
            return XDocument.Load(_file).Root.Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => e.Value);
        }

        public string GetString(string key, string defValue)
        {
            lock (_lock)
            {
                string value;
                return Load().TryGetValue(key, out value) ? value : defValue;
            }
        }

        public ISharedPreferencesEditor Edit()
        {
            // Hands back this same object, so every editor taken from it shares one set of pending
            // edits, unlike Android, where each call to Edit gives a separate editor.
            return this;
        }

        public ISharedPreferencesEditor PutString(string key, string value)
        {
            _edits[key] = value;
            return this;
        }

        public bool Commit()
        {
            lock (_lock)
            {
                var values = Load();
                foreach (var edit in _edits)
                {
                    if (edit.Value == null)
                        values.Remove(edit.Key);
                    else
                        values[edit.Key] = edit.Value;
                }
                _edits.Clear();
                Directory.CreateDirectory(Path.GetDirectoryName(_file));
                new XElement("map", values.Select(v => new XElement("string", new XAttribute("name", v.Key), v.Value))).Save(_file);
                // A failed write throws here instead of returning false, as Android's Commit does.
                return true;
            }
        }
    }

    public class Intent
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraStream = "android.intent.extra.STREAM";

        public Intent()
        {
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Type Component { get; private set; }
        public string Action { get; private set; }
        public string Type { get; private set; }
        public Bundle Extras { get; private set; }

        public Intent PutExtra(string name, object value)
        {
            if (Extras == null)
                Extras = new Bundle();
            Extras.Values[name] = value;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            return new Intent("android.intent.action.CHOOSER").PutExtra("android.intent.extra.TITLE", title).PutExtra("android.intent.extra.INTENT", target);
        }

        public override string ToString()
        {
            var extras = Extras == null ? "" : string.Concat(Extras.Values.Select(e => "\n  " + e.Key + " = " + e.Value));
            return Action + (Type == null ? "" : " (" + Type + ")") + extras.Replace("\n", "\n  ");
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; private set; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        KeyboardHidden = 32,
        Orientation = 128,
        ScreenSize = 1024,
    }

    public enum PackageInfoFlags
    {
        None = 0,
    }

    public class PackageInfo
    {
        public string VersionName { get; set; }
    }

    public class PackageManager
    {
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // Ignores packageName and flags and always answers with the host's version, unlike
            // Android, which throws for a package that is not installed.
            return new PackageInfo() { VersionName = Host.Current.VersionName };
        }
    }
}

namespace Android.Content.Res
{
    public class Configuration
    {
        public int SmallestScreenWidthDp { get; set; }
    }

    // The app's resource files, found through its Resource class (its R)
    public class Resources
    {
        readonly Type _resource;
        readonly string _folder;
        readonly Dictionary<string, string> _strings = new Dictionary<string, string>();
        readonly Dictionary<string, string[]> _arrays = new Dictionary<string, string[]>();

        public Resources(Type resource, string folder, int smallestWidthDp)
        {
            _resource = resource;
            _folder = folder;
            foreach (var file in Directory.GetFiles(Path.Combine(folder, "values"), "*.xml"))
            {
                var root = XDocument.Load(file).Root;
                foreach (var s in root.Elements("string"))
                    _strings[(string)s.Attribute("name")] = s.Value;
                foreach (var a in root.Elements("string-array"))
                    _arrays[(string)a.Attribute("name")] = a.Elements("item").Select(i => i.Value).ToArray();
            }
            // Metrics are fixed rather than read from a screen: density 2 and a 16:9 portrait
            // size, so a smallest width of 360 dp gives 720 by 1280 pixels.
            DisplayMetrics = new DisplayMetrics() { Density = 2, WidthPixels = smallestWidthDp * 2, HeightPixels = smallestWidthDp * 2 * 16 / 9 };
            Configuration = new Configuration() { SmallestScreenWidthDp = smallestWidthDp };
        }

        public DisplayMetrics DisplayMetrics { get; private set; }
        public Configuration Configuration { get; private set; }

        internal string NameOf(string kind, int id)
        {
            var field = _resource.GetNestedType(kind).GetFields().FirstOrDefault(f => (int)f.GetRawConstantValue() == id);
            return field == null ? null : field.Name;
        }

        internal int IdOf(string kind, string name)
        {
            var field = _resource.GetNestedType(kind).GetField(name);
            if (field == null)
                throw new ArgumentException("no " + kind + " " + name);
            return (int)field.GetRawConstantValue();
        }

        internal string LayoutFile(int id)
        {
            return Path.Combine(_folder, "layout", NameOf("Layout", id) + ".axml");
        }

        internal string Text(string value)
        {
            return value != null && value.StartsWith("@string/") ? _strings[value.Substring(8)] : value;
        }

        public string GetString(int id)
        {
            return _strings[NameOf("String", id)];
        }

        public string GetText(int id)
        {
            return GetString(id);
        }

        public string[] GetStringArray(int id)
        {
            return (string[])_arrays[NameOf("Array", id)].Clone();
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public string GetString(string key)
        {
            object value;
            return Values.TryGetValue(key, out value) ? value as string : null;
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
    }

    public class DisplayMetrics
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
    }
}
