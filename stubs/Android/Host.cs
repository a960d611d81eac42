// Stand-in for the Android runtime (Mono.Android): the host that plays Android's part on this
// machine. It keeps one UI thread with a synchronization context (the main looper), the activity
// back stack, the shown dialogs and toasts, granted permissions and the app's resources, and
// prints the screen for the launcher and the tests.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Views;
using Android.Widget;

namespace Android
{
    public static class Host
    {
        static BlockingCollection<Action> queue;
        static Thread ui;
        static int busy, baseline;
        public static Assembly App;
        public static readonly List<Activity> Stack = new List<Activity>();
        public static readonly List<Dialog> Dialogs = new List<Dialog>();
        public static readonly List<string> Toasts = new List<string>();
        public static readonly List<string> Errors = new List<string>();
        public static readonly HashSet<string> Granted = new HashSet<string>();
        public static string ResourceDir;
        /// <summary>
        /// An activity that is finishing but still on the stack is skipped, so the screen shows the
        /// one beneath it.
        /// </summary>
        public static Activity Current => Stack.LastOrDefault(a => !a.IsFinishing);

        class Looper : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Host.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));
        }

        /// <summary>Counts the app's HTTP requests in flight, so Wait lets them answer.</summary>
        class HttpWatch : IObserver<System.Diagnostics.DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            public static int Active;
            public void OnNext(System.Diagnostics.DiagnosticListener l)
            {
                if (l.Name == "HttpHandlerDiagnosticListener") l.Subscribe(this, (name, a, b) => true);
            }
            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref Active);
                else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref Active);
            }
            public void OnCompleted() { }
            public void OnError(Exception e) { }
        }
        static IDisposable watch;

        public static bool OnUiThread => Thread.CurrentThread == ui;

        /// <summary>Starts the UI thread and the app's launcher activity.</summary>
        public static void Launch(Assembly app)
        {
            App = app;
            watch ??= System.Diagnostics.DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
            queue?.CompleteAdding();
            Stack.Clear(); Dialogs.Clear(); Toasts.Clear(); Errors.Clear();
            lock (Granted) Granted.Clear();
            var data = System.Environment.GetEnvironmentVariable("ANDROID_DATA") ?? Path.Combine(AppContext.BaseDirectory, "device");
            System.Environment.SetEnvironmentVariable("HOME", data);
            Directory.CreateDirectory(Path.Combine(data, "Documents"));
            ResourceDir = Path.Combine(AppContext.BaseDirectory, "Resources");
            ThreadPool.GetMaxThreads(out var max, out _);
            ThreadPool.GetAvailableThreads(out var free, out _);
            baseline = max - free;
            queue = new BlockingCollection<Action>();
            ui = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new Looper());
                foreach (var a in queue.GetConsumingEnumerable())
                {
                    try { a(); }
                    catch (Exception e) { Errors.Add(e.ToString()); }
                    finally { Interlocked.Decrement(ref busy); }
                }
            }) { IsBackground = true, Name = "main" };
            ui.Start();
            var launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Run(() => Application.Context.StartActivity(launcher));
            Wait();
        }

        public static void Post(Action a)
        {
            Interlocked.Increment(ref busy);
            queue.Add(a);
        }

        /// <summary>Runs an action on the UI thread and waits for it.</summary>
        public static void Run(Action a)
        {
            if (OnUiThread) { a(); return; }
            Exception error = null;
            using var done = new ManualResetEventSlim();
            Post(() => { try { a(); } catch (Exception e) { error = e; } finally { done.Set(); } });
            done.Wait();
            if (error != null) throw error;
        }

        /// <summary>Lets the UI queue and background work settle, as a user waiting would.</summary>
        public static void Wait(int seconds = 60)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            int quiet = 0;
            while (DateTime.UtcNow < end && quiet < 5)
            {
                Thread.Sleep(20);
                ThreadPool.GetMaxThreads(out var max, out _);
                ThreadPool.GetAvailableThreads(out var free, out _);
                bool idle = Volatile.Read(ref busy) == 0 && max - free <= baseline && ThreadPool.PendingWorkItemCount == 0
                    && Android.App.Job.JobScheduler.Running == 0 && Volatile.Read(ref HttpWatch.Active) == 0;
                quiet = idle ? quiet + 1 : 0;
            }
        }

        internal static void Start(Android.Content.Intent intent, int requestCode, Activity caller)
        {
            if (intent.Flags.HasFlag(Android.Content.ActivityFlags.ClearTask))
                foreach (var old in Stack.ToList()) old.Finish();
            // The activity is built and Create runs at once, on the caller's thread and inside the
            // caller's call. The calling activity is neither paused nor stopped; Android runs
            // these steps later, from the main looper.
            var a = (Activity)Activator.CreateInstance(intent.Component);
            a.Intent = intent;
            a.Caller = caller;
            a.RequestCode = requestCode;
            Stack.Add(a);
            a.Create();
        }

        internal static void Finished(Activity a)
        {
            Stack.Remove(a);
            Dialogs.RemoveAll(d => d.Owner == a);
        }

        // ---- resources ----
        static Dictionary<int, string> names;
        static Dictionary<string, int> ids;
        static void LoadIds()
        {
            if (names != null) return;
            names = new Dictionary<int, string>();
            ids = new Dictionary<string, int>();
            var res = App.GetTypes().First(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
            foreach (var kind in res.GetNestedTypes())
                foreach (var f in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    var key = kind.Name.ToLower() + "/" + f.Name;
                    var v = (int)f.GetRawConstantValue();
                    names[v] = key;
                    ids[key] = v;
                }
        }

        public static string NameOf(int id) { LoadIds(); return names.TryGetValue(id, out var n) ? n : null; }
        public static int IdOf(string reference)
        {
            LoadIds();
            var parts = reference.TrimStart('@', '+').Split('/');
            var key = parts[0].ToLower() + "/" + parts[1];
            return ids.TryGetValue(key, out var v) ? v : 0;
        }

        public static string String(int id) => XDocument.Load(Path.Combine(ResourceDir, "values", "strings.xml")).Root
            .Elements("string").First(e => (string)e.Attribute("name") == NameOf(id).Split('/')[1]).Value;

        public static XElement Xml(int id, string folder)
        {
            var n = NameOf(id);
            if (n == null) return null;
            return XDocument.Load(Path.Combine(ResourceDir, folder, n.Split('/')[1] + ".xml")).Root;
        }

        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        static readonly XNamespace appNs = "http://schemas.android.com/apk/res-auto";

        /// <summary>Builds the views of a layout file of the app.</summary>
        public static View Inflate(Android.Content.Context context, int layout)
        {
            // This built-in list row is a bare TextView with id Text1, without reading any layout
            // file.
            if (layout == Android.Resource.Layout.SimpleListItem1)
                return new TextView(context) { Id = Android.Resource.Id.Text1 };
            return Build(context, Xml(layout, "layout"));
        }

        static View Build(Android.Content.Context context, XElement e)
        {
            if (e.Name.LocalName == "include")
                return Build(context, Xml(IdOf((string)e.Attribute("layout")), "layout"));
            var name = e.Name.LocalName.Split('.').Last();
            var type = typeof(Host).Assembly.GetTypes().FirstOrDefault(t => t.Name == name && typeof(View).IsAssignableFrom(t))
                ?? throw new InvalidOperationException("no view " + e.Name);
            var v = (View)Activator.CreateInstance(type, context);
            var id = (string)e.Attribute(android + "id");
            if (id != null) v.Id = IdOf(id);
            var text = (string)e.Attribute(android + "text");
            // Only id, text, visibility and the navigation header and menu attributes are read
            // from a layout. Sizes, margins, styles and other attributes have no effect, and text
            // that does not start with "@string/" is shown as written.
            if (text != null) ((TextView)v).Text = text.StartsWith("@string/") ? String(IdOf(text)) : text;
            var vis = (string)e.Attribute(android + "visibility");
            if (vis != null) v.Visibility = vis == "gone" ? ViewStates.Gone : vis == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            if (v is Android.Support.Design.Widget.NavigationView nav)
            {
                var header = (string)e.Attribute(appNs + "headerLayout");
                if (header != null) nav.Header = Inflate(context, IdOf(header));
                var menu = (string)e.Attribute(appNs + "menu");
                if (menu != null)
                    foreach (var item in Xml(IdOf(menu), "menu").Descendants("item"))
                        nav.Items.Add(new Android.Views.MenuItem { ItemId = IdOf((string)item.Attribute(android + "id")) });
            }
            if (v is ViewGroup g)
                foreach (var c in e.Elements()) g.AddView(Build(context, c));
            return v;
        }

        // ---- the user's finger ----
        /// <summary>Carries out one launcher command, waits for the app to settle and returns the screen.</summary>
        public static string Execute(string line)
        {
            var w = line.Trim().Split(' ', 3);
            string error = null;
            Run(() =>
            {
                try
                {
                    switch (w[0])
                    {
                        case "type": ((TextView)Need(w[1])).Text = w.Length > 2 ? w[2] : ""; break;
                        case "tap": case "check": Need(w[1]).PerformClick(); break;
                        case "item": ((AbsListView)Need(w[1])).TapItem(int.Parse(w[2])); break;
                        case "seek": ((SeekBar)Need(w[1])).Progress = int.Parse(w[2]); break;
                        case "draw":
                            var p = w[2].Split(' ').Select(x => float.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                            Need(w[1]).Stroke(p[0], p[1], p[2], p[3]); break;
                        case "menu":
                            var nav = (Android.Support.Design.Widget.NavigationView)Need("nav_view");
                            nav.Select(IdOf("id/" + w[1])); break;
                        case "dialog":
                            var text = line.Trim().Substring(7);
                            if (!Dialogs.ToList().Any(d => d.Press(text))) error = "no dialog button " + text; break;
                        case "back":
                            // Back drops the top dialog without calling anything on it, so no
                            // cancel or dismiss handlers run. With no dialog shown, back goes to
                            // the current activity.
                            if (Dialogs.Count > 0) Dialogs.RemoveAt(Dialogs.Count - 1); else Current?.OnBackPressed(); break;
                        case "wait": break;
                        default: error = "unknown command " + w[0]; break;
                    }
                }
                catch (Exception e) { error = e.ToString(); }
            });
            Wait();
            var screen = Screen();
            lock (Errors) { foreach (var e in Errors) screen += "! " + e + "\n"; Errors.Clear(); }
            return (error != null ? "! " + error + "\n" : "") + screen;
        }

        static View Need(string idName) => Find(idName) ?? throw new InvalidOperationException("no view " + idName + " on the screen");

        // ---- the screen ----
        public static string Screen()
        {
            var sb = new StringBuilder();
            Run(() =>
            {
                var a = Current;
                sb.AppendLine("activity: " + (a?.GetType().Name ?? "(none)"));
                if (a?.Content != null) Describe(a.Content, sb, 1);
                foreach (var d in Dialogs.ToList())
                {
                    sb.AppendLine("dialog: " + d.Describe());
                    if (d.View != null) Describe(d.View, sb, 1);
                }
                foreach (var t in Toasts) sb.AppendLine("toast: " + t);
                Toasts.Clear();
            });
            return sb.ToString();
        }

        static void Describe(View v, StringBuilder sb, int depth)
        {
            if (v.Visibility != ViewStates.Visible) { if (v.Id != 0) sb.AppendLine(new string(' ', depth * 2) + $"{v.GetType().Name} {Label(v)} (gone)"); return; }
            var info = v.Describe();
            if (v.Id != 0 || info != null)
                sb.AppendLine(new string(' ', depth * 2) + $"{v.GetType().Name} {Label(v)} {info}".TrimEnd());
            foreach (var c in v.Children()) Describe(c, sb, depth + 1);
        }

        static string Label(View v) => v.Id == 0 ? "" : (NameOf(v.Id)?.Split('/')[1] ?? v.Id.ToString());

        /// <summary>Finds a view by its id name on the screen: the open dialog first, then the activity.</summary>
        public static View Find(string idName)
        {
            var id = IdOf("id/" + idName);
            foreach (var d in Enumerable.Reverse(Dialogs.ToList()))
            {
                var v = d.View?.FindViewById(id);
                if (v != null) return v;
            }
            return Current?.Content?.FindViewById(id);
        }
    }
}
