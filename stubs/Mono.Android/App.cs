// Stands in for Xamarin.Android's Android.App (Mono.Android): activities, fragments, the action bar
// with tabs, alert dialogs and notifications, shown in text through Phone.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        /// <summary>
        /// The actions are dropped in this stub, while Xamarin.Android's attribute keeps them in
        /// its Actions property for the manifest's intent filter.
        /// </summary>
        public IntentFilterAttribute(string[] actions) { }
        public string[] Categories { get; set; }
        public string DataMimeType { get; set; }
    }

    public enum Result { Canceled = 0, Ok = -1 }

    public class Application : Context
    {
        internal static Application Instance;

        public static Context Context => Instance;
    }

    public class Activity : Context
    {
        internal View Content;
        ActionBar actionBar;

        public ActionBar ActionBar => actionBar ?? (actionBar = new ActionBar(this));
        public Application Application => Application.Instance;
        public LayoutInflater LayoutInflater { get; } = new LayoutInflater();
        public MenuInflater MenuInflater { get; } = new MenuInflater();

        protected internal virtual void OnCreate(Bundle savedInstanceState) { }

        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public void SetContentView(int layoutResID)
        {
            Content = LayoutInflater.Inflate(layoutResID, null);
        }

        public T FindViewById<T>(int id) where T : View => Content?.FindViewById<T>(id);

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            Phone.AskForFiles(this, intent, requestCode);
        }

        /// <summary>Runs at once on the UI thread, else is queued to it.</summary>
        public void RunOnUiThread(Action action)
        {
            Phone.Post(action);
        }

        public void Finish()
        {
            Phone.Close(this);
        }
    }

    public class Fragment
    {
        public Activity Activity { get; internal set; }
        public Android.Content.Res.Resources Resources => Activity.Resources;

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public void StartActivity(Intent intent) => Activity.StartActivity(intent);
    }

    public class FragmentTransaction
    {
        internal int ContainerId;
        internal Fragment Fragment;

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            ContainerId = containerViewId;
            Fragment = fragment;
            return this;
        }
    }

    public enum ActionBarNavigationMode { Tabs = 2 }

    public class ActionBar
    {
        public class TabEventArgs : EventArgs
        {
            public FragmentTransaction FragmentTransaction { get; } = new FragmentTransaction();
        }

        public class Tab
        {
            internal string Text;
            public int Position { get; internal set; }
            public event EventHandler<TabEventArgs> TabSelected;
            public event EventHandler<TabEventArgs> TabUnselected;

            public Tab SetText(int resId)
            {
                Text = Phone.GetString(resId);
                return this;
            }

            internal FragmentTransaction Select(bool selected)
            {
                var args = new TabEventArgs();
                (selected ? TabSelected : TabUnselected)?.Invoke(this, args);
                return args.FragmentTransaction;
            }
        }

        readonly Activity activity;
        internal readonly List<Tab> Tabs = new List<Tab>();
        internal Tab Selected;

        internal ActionBar(Activity activity) { this.activity = activity; }

        public ActionBarNavigationMode NavigationMode { get; set; }

        public Tab NewTab() => new Tab();

        /// <summary>The first tab added is selected.</summary>
        public void AddTab(Tab tab)
        {
            tab.Position = Tabs.Count;
            Tabs.Add(tab);
            if (Selected == null)
            {
                SelectTab(tab);
            }
        }

        /// <summary>Commits the selected tab's fragment transaction: its view goes into the container.</summary>
        public void SelectTab(Tab tab)
        {
            // Selecting the tab that is already selected does nothing in this stub, while Android
            // raises that tab's TabReselected event.
            if (tab == Selected)
            {
                return;
            }
            // The unselected tab gets its own transaction, which is discarded here; Android passes
            // one transaction to both handlers and commits it once.
            Selected?.Select(false);
            Selected = tab;
            FragmentTransaction transaction = tab.Select(true);
            if (transaction.Fragment != null)
            {
                var container = activity.FindViewById<ViewGroup>(transaction.ContainerId);
                transaction.Fragment.Activity = activity;
                container.Children.Clear();
                container.Children.Add(transaction.Fragment.OnCreateView(activity.LayoutInflater, container, null));
            }
        }
    }

    public class AlertDialog
    {
        public class Builder
        {
            readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context context) { }

            public Builder SetTitle(string title) { dialog.Title = title; return this; }
            public Builder SetMessage(string message) { dialog.Message = message; return this; }

            /// <summary>
            /// Positive and negative buttons are appended to one list here, so setting one twice
            /// shows two buttons; Android keeps a single positive and a single negative button, the
            /// last one set.
            /// </summary>
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.Buttons.Add((text, handler));
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.Buttons.Add((text, handler));
                return this;
            }

            public AlertDialog Create() => dialog;

            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }
        }

        internal string Title;
        internal string Message;
        internal readonly List<(string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons = new List<(string, EventHandler<DialogClickEventArgs>)>();

        /// <summary>Raised when the dialog is closed without a button, with the back key.</summary>
        public event EventHandler CancelEvent;

        public void Show() => Phone.Open(this);

        internal void Cancel() => CancelEvent?.Invoke(this, EventArgs.Empty);

        public override string ToString()
        {
            return "dialog: " + Title + " | " + Message + " | " + string.Join(" ", Buttons.Select(b => "[" + b.Text + "]"));
        }
    }

    [Flags]
    public enum PendingIntentFlags { OneShot = 1073741824 }

    public class PendingIntent
    {
        internal Intent Intent;

        /// <summary>
        /// The request code and flags are ignored here; on Android, OneShot lets the pending intent
        /// be used only once.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent { Intent = intent };
        }
    }

    public class Notification
    {
        internal string Title;
        internal string Text;
        internal PendingIntent ContentIntent;
    }

    public class NotificationManager
    {
        public void Notify(int id, Notification notification)
        {
            Phone.Show("notification " + id + ": " + notification.Title + " | " + notification.Text
                + (notification.ContentIntent != null ? " | tap opens " + notification.ContentIntent.Intent : ""));
        }
    }
}

namespace Android.Support.V4.App
{
    // Stands in for the Android support library's NotificationCompat (Xamarin.Android.Support.v4).
    public class NotificationCompat
    {
        public class Builder
        {
            readonly Android.App.Notification notification = new Android.App.Notification();

            public Builder(Context context) { }

            /// <summary>
            /// Auto-cancel is ignored in this stub; on Android it removes the notification when the
            /// user taps it.
            /// </summary>
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetContentIntent(Android.App.PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Android.App.Notification Build() => notification;
        }
    }
}
