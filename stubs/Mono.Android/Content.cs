// Stands in for Xamarin.Android's Android.Content, Android.Content.PM and Android.Content.Res
// (Mono.Android): contexts, intents, the clipboard, the package manager and the app's resources.
using System;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    public abstract class Context
    {
        public const string NotificationService = "notification";

        public Resources Resources { get; } = new Resources();
        public PackageManager PackageManager { get; } = new PackageManager();
        public string PackageName => Phone.Manifest.Attribute("package").Value;

        public object GetSystemService(string name)
        {
            // Only these three names give a service; others, such as "window", give null here,
            // where Android returns that service.
            switch (name)
            {
                case "connectivity": return new Android.Net.ConnectivityManager();
                case "clipboard": return new ClipboardManager();
                case NotificationService: return new Android.App.NotificationManager();
            }
            return null;
        }

        /// <summary>An activity of the app is opened; anything else goes to the app that handles it.</summary>
        public void StartActivity(Intent intent)
        {
            // Nothing fails here: an intent that no app handles is only shown as text, where
            // Android throws ActivityNotFoundException.
            if (intent.Component != null)
            {
                Phone.Launch(intent.Component);
            }
            else
            {
                Phone.Show("opens " + intent.Action + " " + intent.Data);
            }
        }
    }

    public class Intent
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";

        internal Type Component;
        internal string Title;
        internal bool AllowMultiple;
        string type;

        public Intent() { }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context context, Type type) { Component = type; }

        public string Action { get; private set; }
        public Android.Net.Uri Data { get; set; }
        public ClipData ClipData { get; set; }

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetType(string type) { this.type = type; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; this.type = type; return this; }

        public Intent PutExtra(string name, bool value)
        {
            // Only the allow-multiple extra set to true is kept and other extras are dropped,
            // whereas Android stores every extra.
            AllowMultiple |= name == ExtraAllowMultiple && value;
            return this;
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            return new Intent { Action = ActionChooser, Title = title, AllowMultiple = target.AllowMultiple };
        }

        public override string ToString() => Action + " " + Data + " (" + type + ")";
    }

    public class ClipData
    {
        public class Item
        {
            public Android.Net.Uri Uri { get; internal set; }
            public string Text { get; internal set; }
        }

        internal readonly System.Collections.Generic.List<Item> Items = new System.Collections.Generic.List<Item>();

        public int ItemCount => Items.Count;
        public Item GetItemAt(int index) => Items[index];

        public static ClipData NewPlainText(string label, string text)
        {
            var clip = new ClipData();
            clip.Items.Add(new Item { Text = text });
            return clip;
        }
    }

    /// <summary>One clipboard for the whole phone.</summary>
    public class ClipboardManager
    {
        static ClipData primary;

        public ClipData PrimaryClip
        {
            get { return primary; }
            set { primary = value; Phone.Show("clipboard holds: " + value.GetItemAt(0).Text); }
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { SingleTop = 1 }

    public enum ScreenOrientation { Portrait = 1 }

    public class PackageInfo
    {
        public string VersionName { get; internal set; }
    }

    /// <summary>Reports the app's AndroidManifest.xml.</summary>
    public class PackageManager
    {
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            // The package name and flags are ignored, and the version always comes from the
            // manifest; Android throws NameNotFoundException for an unknown package.
            return new PackageInfo { VersionName = Phone.Manifest.Attribute(Phone.AndroidNs + "versionName").Value };
        }
    }
}

namespace Android.Content.Res
{
    /// <summary>The strings of the app's Resources/values files.</summary>
    public class Resources
    {
        public string GetString(int id) => Phone.GetString(id);
    }
}
