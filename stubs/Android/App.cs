// Stand-in for Mono.Android's Android.App, Android.Content, Android.OS and Java.* types that the
// app calls: activities and their lifecycle, intents, bundles, shared preferences, permissions,
// dialogs, toasts, broadcasts and the job scheduler. Only the members the app uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        object value;
        public void Dispose() { }
        public static implicit operator Object(int value) => new Object { value = value };
        public static explicit operator int(Object o) => (int)o.value;
    }
    public class Exception : System.Exception { public Exception() { } public Exception(string m) : base(m) { } }
    public class Class : Object
    {
        public Type Type;
        public static Class FromType(Type t) => new Class { Type = t };
    }
}
namespace Java.IO
{
    public class IOException : Java.Lang.Exception { public IOException(string m) : base(m) { } }
    public class FileNotFoundException : IOException { public FileNotFoundException(string m) : base(m) { } }
    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = path; }
        public string AbsolutePath { get; }
    }
}
namespace Java.Security { class Placeholder { } }
namespace Android.Webkit { class Placeholder { } }
namespace Android.Provider { class Placeholder { } }
namespace Android.Locations { class Placeholder { } }
namespace Android.InputMethodServices { class Placeholder { } }
namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.All)] public class GeneratedEnumAttribute : Attribute { }
}
namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string Camera = "android.permission.CAMERA";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
        }
    }
    public static class Resource
    {
        public static class Layout { public const int SimpleListItem1 = 0x01090003; }
        public static class Id { public const int Text1 = 0x01020014; }
    }
}
namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public int GetInt(string k) => Values.TryGetValue(k, out var v) && v is int i ? i : 0;
        public string GetString(string k) => Values.TryGetValue(k, out var v) ? v as string : null;
        public bool GetBoolean(string k) => Values.TryGetValue(k, out var v) && v is bool b && b;
    }
    /// <summary>The main looper is the host's UI thread; a handler on it runs posted actions there.</summary>
    public class Looper { public static Looper MainLooper { get; } = new Looper(); }
    public class Handler
    {
        public Handler(Looper looper) { }
        /// <summary>
        /// The looper argument is ignored and every action goes to the host's queue, unlike
        /// Android, which queues it on the given looper.
        /// </summary>
        public bool Post(Action action) { Android.Host.Post(action); return true; }
    }
    public enum BuildVersionCodes { Gingerbread = 9, O = 26 }
    /// <summary>
    /// Always reports O, unlike Android, which reports the running device's version.
    /// </summary>
    public static class Build { public static class VERSION { public static BuildVersionCodes SdkInt => BuildVersionCodes.O; } }
    public static class Environment
    {
        /// <summary>
        /// A folder under the personal folder, not the device's shared storage as on Android.
        /// </summary>
        public static Java.IO.File ExternalStorageDirectory =>
            new Java.IO.File(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "sdcard"));
    }
}
namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
    public class PackageInfo { public string VersionName { get; set; } }
    public class PackageManager
    {
        public const string FeatureCamera = "android.hardware.camera";
        public const string FeatureCameraFront = "android.hardware.camera.front";
        static XElement Manifest => XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root;
        internal static string Package => (string)Manifest.Attribute("package");
        public PackageInfo GetPackageInfo(string name, int flags) =>
            new PackageInfo { VersionName = (string)Manifest.Attribute((XNamespace)"http://schemas.android.com/apk/res/android" + "versionName") };
        /// <summary>
        /// Only the back camera is reported present; on Android the answer comes from the device.
        /// </summary>
        public bool HasSystemFeature(string f) => f == FeatureCamera;
    }
}
namespace Android.Content.Res
{
    public enum Orientation { Undefined, Portrait, Landscape }
    public class Configuration { public Orientation Orientation => Orientation.Portrait; }
    public class Resources
    {
        public Configuration Configuration { get; } = new Configuration();
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}
namespace Android.Util
{
    public enum ComplexUnitType { Px, Dip }
    /// <summary>
    /// Fixed at 1, so dip equals pixels here; on Android density depends on the screen.
    /// </summary>
    public class DisplayMetrics { public float Density = 1f; }
    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics m) => unit == ComplexUnitType.Dip ? value * m.Density : value;
    }
}
namespace Android.Content
{
    [Flags] public enum ActivityFlags { ClearTop = 0x4000000, NewTask = 0x10000000, ClearTask = 0x8000 }
    public enum FileCreationMode { Private = 0 }

    public class Intent : Java.Lang.Object
    {
        public Intent() { }
        public Intent(Context context, Type type) { Component = type; }
        public Type Component { get; set; }
        public string Action { get; set; }
        public ActivityFlags Flags { get; private set; }
        public Bundle Extras { get; } = new Bundle();
        public Intent PutExtra(string k, string v) { Extras.Values[k] = v; return this; }
        public Intent PutExtra(string k, bool v) { Extras.Values[k] = v; return this; }
        public Intent PutExtra(string k, int v) { Extras.Values[k] = v; return this; }
        public string GetStringExtra(string k) => Extras.GetString(k);
        public Intent AddFlags(ActivityFlags f) { Flags |= f; return this; }
        public Intent SetAction(string a) { Action = a; return this; }
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action) { Action = action; }
        public string Action { get; }
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context c, Java.Lang.Class cls) { Type = cls.Type; }
        public Type Type { get; }
    }

    [AttributeUsage(AttributeTargets.Class)] public class BroadcastReceiverAttribute : Attribute { }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        bool Commit();
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    /// <summary>Preferences kept in a JSON file under the app's data folder.</summary>
    class FilePreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        readonly string file;
        Dictionary<string, string> values;
        public FilePreferences(string name)
        {
            file = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), name + ".prefs.json");
            values = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
        }
        public string GetString(string key, string defValue) => values.TryGetValue(key, out var v) && v != null ? v : defValue;
        public ISharedPreferencesEditor Edit() => this;
        public ISharedPreferencesEditor PutString(string key, string value) { values[key] = value; return this; }
        public bool Commit() { lock (typeof(FilePreferences)) File.WriteAllText(file, JsonConvert.SerializeObject(values)); return true; }
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string JobSchedulerService = "jobscheduler";
        static readonly List<(BroadcastReceiver r, IntentFilter f, Context owner)> receivers = new List<(BroadcastReceiver, IntentFilter, Context)>();

        public string PackageName => PackageManager.Package;
        public PackageManager PackageManager { get; } = new PackageManager();
        public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();
        public Context ApplicationContext => Android.App.Application.Context;
        /// <summary>
        /// Mode is ignored and each call makes a new instance read from the file. On Android every
        /// caller shares one instance per name, so uncommitted edits are seen by other callers
        /// there but not here.
        /// </summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => new FilePreferences(name);
        /// <summary>
        /// Only the job scheduler is known; any other service name gives null.
        /// </summary>
        public object GetSystemService(string name) => name == JobSchedulerService ? Android.App.Job.JobScheduler.Instance : null;
        public Permission CheckSelfPermission(string p) { lock (Android.Host.Granted) return Android.Host.Granted.Contains(p) ? Permission.Granted : Permission.Denied; }
        public Intent RegisterReceiver(BroadcastReceiver r, IntentFilter f) { lock (receivers) receivers.Add((r, f, this)); return null; }
        /// <summary>As on Android, a destroyed component's receivers are unregistered.</summary>
        internal void Destroy() { lock (receivers) receivers.RemoveAll(x => x.owner == this); }
        public void SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> targets;
            lock (receivers) targets = receivers.Where(x => x.f.Action == intent.Action).Select(x => x.r).ToList();
            foreach (var r in targets) Android.Host.Post(() => r.OnReceive(Android.Host.Current ?? (Context)Android.App.Application.Context, intent));
        }

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
        public virtual void StartActivity(Intent intent) => Android.Host.Post(() => Android.Host.Start(intent, -1, null));
    }
}
namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Theme { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }
    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute { public string Name { get; set; } public string Permission { get; set; } }

    public enum Result { Canceled = 0, Ok = -1 }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Fragment : Java.Lang.Object
    {
        /// <summary>
        /// Empty body: nothing is started, unlike Android, which launches the activity.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode) { }
    }

    public class Window
    {
        /// <summary>
        /// Flags are ignored.
        /// </summary>
        public void AddFlags(WindowManagerFlags f) { }
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; }
        internal Activity Caller;
        internal int RequestCode = -1;
        Result result = Result.Canceled;
        Intent resultData;
        public bool IsFinishing { get; private set; }
        public View Content { get; private set; }
        public Window Window { get; } = new Window();
        public IWindowManager WindowManager { get; } = new WindowManagerImpl();
        public ScreenOrientation RequestedOrientation { get; set; }
        public LayoutInflater LayoutInflater => new LayoutInflater(this);

        internal void Create()
        {
            // OnCreate then OnResume with a null bundle; Android also calls OnStart between them.
            OnCreate(null);
            if (!IsFinishing) OnResume();
        }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual void OnBackPressed() => Finish();
        public bool RequestWindowFeature(WindowFeatures f) => true;

        public void SetContentView(int layout) => Content = Android.Host.Inflate(this, layout);
        public T FindViewById<T>(int id) where T : View => (T)Content?.FindViewById(id);
        public void RunOnUiThread(Action a)
        {
            if (Android.Host.OnUiThread) a(); else Android.Host.Post(a);
        }

        public void StartActivityForResult(Intent intent, int requestCode) => Android.Host.Post(() => Android.Host.Start(intent, requestCode, this));

        public void SetResult(Result code, Intent data) { result = code; resultData = data; }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            // Answered like a user who allows every permission asked for.
            lock (Android.Host.Granted) foreach (var p in permissions) Android.Host.Granted.Add(p);
            Android.Host.Post(() => OnRequestPermissionsResult(requestCode, permissions, permissions.Select(_ => Permission.Granted).ToArray()));
        }

        public virtual void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            Android.Host.Post(() =>
            {
                OnPause();
                Android.Host.Finished(this);
                if (Caller != null && RequestCode >= 0 && !Caller.IsFinishing)
                    Caller.OnActivityResult(RequestCode, result, resultData);
            });
        }
    }

    class WindowManagerImpl : IWindowManager { public Display DefaultDisplay { get; } = new Display(); }

    public class Dialog : Java.Lang.Object
    {
        internal Activity Owner;
        public View View { get; internal set; }
        public string Title, Message;
        internal readonly List<(string text, EventHandler<DialogClickEventArgs> handler)> Buttons = new List<(string, EventHandler<DialogClickEventArgs>)>();
        public Dialog(Context context) { Owner = context as Activity; }
        public void Show() { Android.Host.Run(() => { if (!Android.Host.Dialogs.Contains(this)) Android.Host.Dialogs.Add(this); }); }
        public void Dismiss() { Android.Host.Run(() => Android.Host.Dialogs.Remove(this)); }
        public void Hide() => Dismiss();
        /// <summary>
        /// Ignored, unlike Android, where a non-cancelable dialog cannot be closed with Back or an
        /// outside touch.
        /// </summary>
        public void SetCancelable(bool c) { }
        public void SetTitle(string t) => Title = t;
        public virtual void SetMessage(string m) => Message = m;
        internal string Describe() => string.Join(" | ", new[] { Title, Message }.Where(x => !string.IsNullOrEmpty(x)))
            + (Buttons.Count > 0 ? " [" + string.Join("] [", Buttons.Select(b => b.text)) + "]" : "");

        /// <summary>Taps a dialog button, as a finger would.</summary>
        public bool Press(string text)
        {
            var b = Buttons.FirstOrDefault(x => x.text == text);
            if (b.text == null) return false;
            Dismiss();
            b.handler?.Invoke(this, new DialogClickEventArgs());
            return true;
        }
    }

    public class DialogClickEventArgs : EventArgs { }

    public class AlertDialog : Dialog
    {
        public AlertDialog(Context context) : base(context) { }
        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => Buttons.Add((text, handler));

        public class Builder
        {
            readonly Context context;
            string title, message;
            View view;
            readonly List<(string, EventHandler<DialogClickEventArgs>)> buttons = new List<(string, EventHandler<DialogClickEventArgs>)>();
            public Builder(Context context) { this.context = context; }
            public Builder SetTitle(string t) { title = t; return this; }
            public Builder SetMessage(string m) { message = m; return this; }
            public Builder SetView(View v) { view = v; return this; }
            public Builder SetCancelable(bool c) => this;
            public Builder SetPositiveButton(string t, EventHandler<DialogClickEventArgs> h) { buttons.Add((t, h)); return this; }
            /// <summary>
            /// Added to the same list as positive buttons, with no separate neutral slot as on
            /// Android.
            /// </summary>
            public Builder SetNeutralButton(string t, EventHandler<DialogClickEventArgs> h) { buttons.Add((t, h)); return this; }
            public AlertDialog Create()
            {
                var d = new AlertDialog(context) { Title = title, Message = message, View = view };
                d.Buttons.AddRange(buttons);
                return d;
            }
            public AlertDialog Show() { var d = Create(); d.Show(); return d; }
        }
    }

    public enum ProgressDialogStyle { Spinner, Horizontal }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context) { }
        public bool Indeterminate { get; set; }
        /// <summary>
        /// Style is ignored.
        /// </summary>
        public void SetProgressStyle(ProgressDialogStyle s) { }
    }

    public abstract class Service : Context { }
}
namespace Android.App.Job
{
    public enum NetworkType { None, Any, Unmetered }

    public class JobInfo : Java.Lang.Object
    {
        public int Id { get; private set; }
        public Type Service { get; private set; }
        public class Builder
        {
            readonly JobInfo info = new JobInfo();
            public Builder(int id, ComponentName component) { info.Id = id; info.Service = component.Type; }
            public Builder SetRequiredNetworkType(NetworkType t) => this;
            public JobInfo Build() => info;
        }
    }

    public class JobParameters : Java.Lang.Object { public int JobId { get; internal set; } }

    public abstract class JobService : Service
    {
        public abstract bool OnStartJob(JobParameters p);
        public abstract bool OnStopJob(JobParameters p);
        /// <summary>
        /// The reschedule flag is ignored, unlike Android, which reschedules the job when it is
        /// true.
        /// </summary>
        public void JobFinished(JobParameters p, bool reschedule) => JobScheduler.Instance.Done(p.JobId, this);
    }

    /// <summary>Runs a scheduled job service at once (the network condition is met on this machine) and keeps it pending until JobFinished.</summary>
    public class JobScheduler : Java.Lang.Object
    {
        internal static readonly JobScheduler Instance = new JobScheduler();
        readonly List<JobInfo> pending = new List<JobInfo>();
        public static int Running => Instance.AllPendingJobs.Count;
        public IList<JobInfo> AllPendingJobs { get { lock (pending) return pending.ToList(); } }
        public int Schedule(JobInfo job)
        {
            lock (pending) { pending.RemoveAll(j => j.Id == job.Id); pending.Add(job); }
            Android.Host.Post(() =>
            {
                var service = (JobService)Activator.CreateInstance(job.Service);
                if (!service.OnStartJob(new JobParameters { JobId = job.Id })) Done(job.Id, service);
            });
            return 1;
        }
        /// <summary>The finished job's service is destroyed, so its receivers go with it.</summary>
        internal void Done(int id, JobService service) { service.Destroy(); lock (pending) pending.RemoveAll(j => j.Id == id); }
    }
}
