// Stands in for the phone around a Xamarin.Android app: its UI thread (with the SynchronizationContext
// awaits return to), the screen with the activity stack and open dialogs, the file chooser, the camera,
// the network switch, the app's package (AndroidManifest.xml and the Resources folder, found through
// the app's Resource class), and, in text, what a person sees: the screen, toasts, dialogs,
// notifications, the clipboard and what other apps are asked to open. A host drives it through the
// methods here as a person would with a finger.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android
{
    public static class Phone
    {
        /// <summary>Whether the phone has a network connection.</summary>
        public static volatile bool Online = true;
        /// <summary>Raised with each toast, dialog, notification, ... as it appears.</summary>
        public static event Action<string> Showing;
        /// <summary>Everything shown since the app started.</summary>
        public static readonly List<string> Shown = new List<string>();

        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        internal static XElement Manifest;
        static string resources;
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        static readonly List<Activity> activities = new List<Activity>();
        static readonly List<AlertDialog> dialogs = new List<AlertDialog>();
        static (Activity Activity, int Code)? chooser;
        static TaskCompletionSource<string> camera;

        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Thread uiThread;

        class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));
        }

        /// <summary>Installs the app and opens its launcher activity; dataDir is the app's own files folder.</summary>
        public static void Start<T>(string dataDir) where T : Activity
        {
            // As on Xamarin.Android, HOME (SpecialFolder.UserProfile) is the app's files folder.
            Directory.CreateDirectory(dataDir);
            Environment.SetEnvironmentVariable("HOME", dataDir);
            if (uiThread == null)
            {
                uiThread = new Thread(Loop) { IsBackground = true, Name = "UI" };
                uiThread.Start();
            }
            Run(() =>
            {
                LoadPackage(typeof(T).Assembly);
                activities.Clear();
                dialogs.Clear();
                chooser = null;
                camera = null;
                lock (Shown)
                {
                    Shown.Clear();
                }
                Application.Instance = new Application();
            });
            Launch(typeof(T));
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UiContext());
            foreach (Action action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // An uncaught exception is shown as a crash, and the loop goes on with the
                    // next action, whereas Android stops the app's process.
                    Show("crash: the app has stopped: " + e);
                }
            }
        }

        static void LoadPackage(Assembly app)
        {
            resources = Path.Combine(AppContext.BaseDirectory, "Resources");
            Manifest = XElement.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));
            Type designer = app.GetType(app.GetCustomAttribute<ResourceDesignerAttribute>().FullName);
            foreach (Type kind in designer.GetNestedTypes())
            {
                foreach (FieldInfo field in kind.GetFields())
                {
                    string name = kind.Name.ToLowerInvariant() + "/" + field.Name;
                    names[(int)field.GetValue(null)] = name;
                    ids[name] = (int)field.GetValue(null);
                }
            }
            foreach (string file in Directory.GetFiles(Path.Combine(resources, "values"), "*.xml"))
            {
                foreach (XElement s in XElement.Load(file).Elements("string"))
                {
                    strings[s.Attribute("name").Value] = s.Value.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"");
                }
            }
        }

        /// <summary>Queues an action to the UI thread, or runs it at once when already there.</summary>
        internal static void Post(Action action)
        {
            if (Thread.CurrentThread == uiThread)
            {
                action();
            }
            else
            {
                queue.Add(action);
            }
        }

        /// <summary>Runs an action on the UI thread and waits for it; its exception comes back to the caller.</summary>
        public static T Run<T>(Func<T> func)
        {
            if (Thread.CurrentThread == uiThread)
            {
                return func();
            }
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                queue.Add(() =>
                {
                    try { result = func(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
            {
                ExceptionDispatchInfo.Throw(error);
            }
            return result;
        }

        public static void Run(Action action) => Run(() => { action(); return 0; });

        internal static void Show(string line)
        {
            lock (Shown)
            {
                Shown.Add(line);
            }
            Showing?.Invoke(line);
        }

        internal static string GetString(int id) => strings[Name(id)];

        internal static string Name(int id) => names.TryGetValue(id, out string name) ? name.Substring(name.IndexOf('/') + 1) : "";

        static string Text(string value) => value != null && value.StartsWith("@string/") ? strings[value.Substring(8)] : value;

        static XElement Load(string folder, int id) => XElement.Load(Path.Combine(resources, folder, Name(id) + ".xml"));

        internal static View Inflate(int layout) => Build(Load("layout", layout));

        static View Build(XElement element)
        {
            // A tag with no widget class of that name becomes a plain ViewGroup, where Android's
            // inflater throws InflateException; only the id, text and visibility attributes are
            // read.
            Type type = typeof(Phone).Assembly.GetType("Android.Widget." + element.Name.LocalName) ?? typeof(ViewGroup);
            var view = (View)Activator.CreateInstance(type);
            string id = (string)element.Attribute(AndroidNs + "id");
            if (id != null)
            {
                view.Id = ids["id/" + id.Substring(id.IndexOf('/') + 1)];
            }
            if (view is TextView textView)
            {
                textView.Text = Text((string)element.Attribute(AndroidNs + "text"));
            }
            view.Visibility = Enum.Parse<ViewStates>((string)element.Attribute(AndroidNs + "visibility") ?? "visible", true);
            if (view is ViewGroup group)
            {
                group.Children.AddRange(element.Elements().Select(Build));
            }
            return view;
        }

        internal static IEnumerable<Views.MenuItem> InflateMenu(int menu)
        {
            return Load("menu", menu).Elements("item").Select(item => new Views.MenuItem
            {
                ItemId = ids["id/" + ((string)item.Attribute(AndroidNs + "id")).Substring(5)],
                Title = Text((string)item.Attribute(AndroidNs + "title"))
            });
        }

        internal static void Launch(Type type)
        {
            Run(() =>
            {
                var activity = (Activity)Activator.CreateInstance(type);
                activities.Add(activity);
                // Only OnCreate runs here, with no saved state; Android follows it with onStart
                // and onResume.
                activity.OnCreate(null);
            });
        }

        internal static void Close(Activity activity) => activities.Remove(activity);

        internal static void Open(AlertDialog dialog)
        {
            dialogs.Add(dialog);
            Show(dialog.ToString());
        }

        internal static void AskForFiles(Activity activity, Intent chooserIntent, int requestCode)
        {
            chooser = (activity, requestCode);
            Show("file chooser: " + chooserIntent.Title + (chooserIntent.AllowMultiple ? " (one or more files)" : ""));
        }

        /// <summary>The camera opens and waits until it is shown an image (its path) or closed (null).</summary>
        public static Task<string> OpenCamera()
        {
            camera = new TaskCompletionSource<string>();
            Show("camera: point it at a QR code");
            return camera.Task;
        }

        static Activity Top => activities.Last();

        static string Label(Activity activity) => activity.GetType().GetCustomAttribute<ActivityAttribute>()?.Label;

        /// <summary>The screen as a person sees it: the activity's title and tabs, its visible views, what is open over it.</summary>
        public static string Screen()
        {
            return Run(() =>
            {
                var text = new StringBuilder();
                ActionBar bar = Top.ActionBar;
                text.AppendLine("=== " + Label(Top) + " ===" + string.Concat(bar.Tabs.Select(t => t == bar.Selected ? "  [" + t.Text + "]" : "  " + t.Text)));
                foreach (string line in Top.Content?.Describe() ?? new string[0])
                {
                    text.AppendLine("  " + line);
                }
                if (chooser != null)
                {
                    text.AppendLine("(file chooser open)");
                }
                if (camera != null)
                {
                    text.AppendLine("(camera open)");
                }
                foreach (AlertDialog dialog in dialogs)
                {
                    text.AppendLine(dialog.ToString());
                }
                return text.ToString();
            });
        }

        static void NoDialog()
        {
            if (dialogs.Count > 0)
            {
                throw new InvalidOperationException("a dialog is open: answer it first");
            }
        }

        static View Find(string name)
        {
            NoDialog();
            ids.TryGetValue("id/" + name, out int id);
            return FindShown(Top.Content, id) ?? throw new InvalidOperationException("no " + name + " on the screen");
        }

        static View FindShown(View view, int id)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
            {
                return null;
            }
            return view.Id == id ? view : (view as ViewGroup)?.Children.Select(c => FindShown(c, id)).FirstOrDefault(v => v != null);
        }

        /// <summary>Taps a view by its id name, or the given row of a list.</summary>
        public static void Tap(string name, int row = -1)
        {
            Run(() =>
            {
                View view = Find(name);
                if (!view.Enabled)
                {
                    // Tapping a disabled view throws here, where on Android the tap does nothing.
                    throw new InvalidOperationException(name + " is disabled");
                }
                if (view is ListView list)
                {
                    if (row < 0 || row >= list.Count)
                    {
                        throw new InvalidOperationException(name + " has no row " + row);
                    }
                    list.PerformItemClick(row);
                }
                else
                {
                    view.PerformClick();
                }
            });
        }

        /// <summary>Types into a text field, replacing what it held.</summary>
        public static void Type(string name, string text)
        {
            Run(() => ((Find(name) as EditText) ?? throw new InvalidOperationException(name + " is no text field")).Text = text);
        }

        static Views.Menu PrepareMenu()
        {
            var menu = new Views.Menu();
            Top.OnPrepareOptionsMenu(menu);
            return menu;
        }

        /// <summary>The titles of the options menu.</summary>
        public static string[] Menu() => Run(() => PrepareMenu().Items.Select(i => i.Title).ToArray());

        /// <summary>Chooses an item of the options menu by its title.</summary>
        public static void Choose(string title)
        {
            Run(() =>
            {
                Views.MenuItem item = PrepareMenu().Items.FirstOrDefault(i => string.Equals(i.Title, title, StringComparison.OrdinalIgnoreCase))
                    ?? throw new InvalidOperationException("no menu item " + title);
                Top.OnOptionsItemSelected(item);
            });
        }

        /// <summary>Picks files in the open file chooser; none closes it without a choice.</summary>
        public static void Pick(params string[] files)
        {
            Run(() =>
            {
                var asked = chooser ?? throw new InvalidOperationException("no file chooser is open");
                chooser = null;
                var uris = files.Select(f => Net.Uri.Parse(new System.Uri(Path.GetFullPath(f)).AbsoluteUri)).ToList();
                var data = new Intent();
                if (uris.Count == 1)
                {
                    data.Data = uris[0];
                }
                else if (uris.Count > 1)
                {
                    data.ClipData = new ClipData();
                    data.ClipData.Items.AddRange(uris.Select(u => new ClipData.Item { Uri = u }));
                }
                asked.Activity.OnActivityResult(asked.Code, uris.Count > 0 ? Result.Ok : Result.Canceled, uris.Count > 0 ? data : null);
            });
        }

        /// <summary>Answers the open dialog with the button of that text.</summary>
        public static void Answer(string button)
        {
            Run(() =>
            {
                AlertDialog dialog = dialogs.LastOrDefault() ?? throw new InvalidOperationException("no dialog is open");
                var chosen = dialog.Buttons.FirstOrDefault(b => string.Equals(b.Text, button, StringComparison.OrdinalIgnoreCase));
                if (chosen.Text == null)
                {
                    throw new InvalidOperationException("the dialog has no button " + button);
                }
                dialogs.Remove(dialog);
                chosen.Handler?.Invoke(dialog, new DialogClickEventArgs());
            });
        }

        /// <summary>Selects the action bar tab at that position.</summary>
        public static void Tab(int position)
        {
            Run(() =>
            {
                NoDialog();
                Top.ActionBar.SelectTab(Top.ActionBar.Tabs[position]);
            });
        }

        /// <summary>Shows the open camera an image file.</summary>
        public static void ShowToCamera(string image)
        {
            Run(() =>
            {
                var open = camera ?? throw new InvalidOperationException("the camera is not open");
                camera = null;
                open.SetResult(Path.GetFullPath(image));
            });
        }

        /// <summary>The back key: closes the camera, the chooser, a dialog or the activity on top, in that order.</summary>
        public static void Back()
        {
            Run(() =>
            {
                if (camera != null)
                {
                    var open = camera;
                    camera = null;
                    open.SetResult(null);
                }
                else if (chooser != null)
                {
                    Pick();
                }
                else if (dialogs.Count > 0)
                {
                    AlertDialog dialog = dialogs[dialogs.Count - 1];
                    dialogs.Remove(dialog);
                    dialog.Cancel();
                }
                else if (activities.Count > 1)
                {
                    // The top activity is dropped without any lifecycle call, and with one
                    // activity left the key does nothing, whereas Android finishes that last
                    // activity.
                    activities.RemoveAt(activities.Count - 1);
                }
            });
        }
    }
}
