// Stand-in for Mono.Android's Android.Views and Android.Widget, and for the Android support
// libraries (Android.Support.V4, V7 and Design): the views and adapters the app's layouts and code
// use, kept as plain objects the launcher can print and tap. Only the members the app uses.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum WindowFeatures { NoTitle = 1 }
    [Flags] public enum WindowManagerFlags { KeepScreenOn = 0x80, Fullscreen = 0x400 }
    public enum SurfaceType { Normal, PushBuffers = 3 }
    public enum SurfaceOrientation { Rotation0, Rotation90, Rotation180, Rotation270 }
    /// <summary>
    /// Rotation is fixed at 0 here, whatever the orientation.
    /// </summary>
    public class Display { public SurfaceOrientation Rotation => SurfaceOrientation.Rotation0; }
    public interface IWindowManager { Display DefaultDisplay { get; } }

    public enum MotionEventActions { Down, Up, Move }
    public class MotionEvent : Java.Lang.Object
    {
        internal float X, Y;
        public MotionEventActions Action { get; set; }
        public float GetX() => X;
        public float GetY() => Y;
    }

    public interface IMenuItem { int ItemId { get; } }
    public class MenuItem : IMenuItem { public int ItemId { get; set; } }

    public class ViewGroup : View
    {
        internal readonly List<View> children = new List<View>();
        public ViewGroup(Context context) : base(context) { }
        public void AddView(View v) => children.Add(v);
        public void AddView(View v, int index) => children.Insert(index, v);
        public void RemoveView(View v) => children.Remove(v);
        public override IEnumerable<View> Children() => children;
        public class LayoutParams : Java.Lang.Object { public int Width, Height; }
    }

    public class View : Java.Lang.Object
    {
        public interface IOnClickListener { void OnClick(View v); }
        IOnClickListener listener;
        public View(Context context) { Context = context; }
        public Context Context { get; }
        public int Id { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public int Width { get; set; }
        public int Height { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; } = new Android.Widget.FrameLayout.LayoutParams(0, 0);
        public event EventHandler Click;
        public event EventHandler<TouchEventArgs> Touch;
        public class TouchEventArgs : EventArgs { public MotionEvent Event { get; set; } }
        /// <summary>A finger drawing a stroke from one point to another.</summary>
        public void Stroke(float x1, float y1, float x2, float y2)
        {
            foreach (var (a, x, y) in new[] { (MotionEventActions.Down, x1, y1), (MotionEventActions.Move, x2, y2), (MotionEventActions.Up, x2, y2) })
                Touch?.Invoke(this, new TouchEventArgs { Event = new MotionEvent { Action = a, X = x, Y = y } });
        }
        public bool HasOnClickListeners => Click != null || listener != null;
        public void SetOnClickListener(IOnClickListener l) => listener = l;
        /// <summary>
        /// Nothing takes focus here; the call only returns true.
        /// </summary>
        public bool RequestFocus() => true;
        public bool Post(Action action) { Android.Host.Post(action); return true; }
        /// <summary>
        /// Background resources are ignored here.
        /// </summary>
        public void SetBackgroundResource(int r) { }
        public virtual IEnumerable<View> Children() => Enumerable.Empty<View>();
        public View FindViewById(int id) => id == 0 ? null : Id == id ? this : Children().Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        internal virtual string Describe() => null;

        /// <summary>A finger tapping the view.</summary>
        public virtual void PerformClick()
        {
            // A disabled view ignores the tap here. Android's performClick calls the listener even
            // when the view is disabled, because the enabled check happens in touch handling. Both
            // the Click event and the set listener run, in that order.
            if (!Enabled) return;
            Click?.Invoke(this, EventArgs.Empty);
            listener?.OnClick(this);
        }
    }

    public class LayoutInflater
    {
        readonly Context context;
        public LayoutInflater(Context context) { this.context = context; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        /// <summary>
        /// The root and attach arguments are ignored: the inflated view is never added to root, and
        /// root is not what gets returned.
        /// </summary>
        public View Inflate(int layout, ViewGroup root) => Android.Host.Inflate(context, layout);
        public View Inflate(int layout, ViewGroup root, bool attach) => Android.Host.Inflate(context, layout);
    }

    public interface ISurfaceHolder
    {
        void SetType(SurfaceType t);
        void AddCallback(ISurfaceHolderCallback c);
        void RemoveCallback(ISurfaceHolderCallback c);
    }

    public interface ISurfaceHolderCallback
    {
        void SurfaceCreated(ISurfaceHolder holder);
        void SurfaceChanged(ISurfaceHolder holder, Format format, int width, int height);
        void SurfaceDestroyed(ISurfaceHolder holder);
    }

    /// <summary>The preview surface: a callback added is told the surface exists at the screen's size.</summary>
    public class SurfaceView : View, ISurfaceHolder
    {
        /// <summary>
        /// Each preview surface reports a fixed 1080x1920 size here.
        /// </summary>
        public SurfaceView(Context context) : base(context) { Width = 1080; Height = 1920; }
        public ISurfaceHolder Holder => this;
        public void SetType(SurfaceType t) { }
        /// <summary>
        /// Every added callback is told about a new surface on the next turn of the UI queue.
        /// RemoveCallback does nothing, so a callback removed before then is still called.
        /// </summary>
        public void AddCallback(ISurfaceHolderCallback c) => Android.Host.Post(() =>
        {
            c.SurfaceCreated(this);
            c.SurfaceChanged(this, Format.Unknown, Width, Height);
        });
        public void RemoveCallback(ISurfaceHolderCallback c) { }
    }
}
namespace Android.Widget
{
    using Android.Views;

    public enum ToastLength { Short, Long }
    public class Toast : Java.Lang.Object
    {
        string text;
        public static Toast MakeText(Context c, string text, ToastLength l) => new Toast { text = text };
        /// <summary>
        /// Show only records the text for the next screen printout; the length is ignored.
        /// </summary>
        public void Show() { lock (Android.Host.Toasts) Android.Host.Toasts.Add(text); }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public string Text { get; set; } = "";
        internal override string Describe() => $"\"{Text}\"";
    }
    public class EditText : TextView { public EditText(Context context) : base(context) { } }
    public class Button : TextView { public Button(Context context) : base(context) { } }
    public class CheckBox : Button
    {
        public CheckBox(Context context) : base(context) { }
        public bool Checked { get; set; }
        public override void PerformClick() { Checked = !Checked; base.PerformClick(); }
        internal override string Describe() => base.Describe() + (Checked ? " [x]" : " [ ]");
    }

    public class SeekBar : View
    {
        public SeekBar(Context context) : base(context) { }
        int progress;
        public int Progress
        {
            get => progress;
            // Each assignment raises ProgressChanged with FromUser true, even when code sets the
            // value, and no maximum is applied. On Android, a value set from code reports FromUser
            // false and is clamped to the bar's range.
            set { progress = value; ProgressChanged?.Invoke(this, new ProgressChangedEventArgs { Progress = value, FromUser = true }); }
        }
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        public class ProgressChangedEventArgs : EventArgs { public int Progress { get; set; } public bool FromUser { get; set; } }
        internal override string Describe() => $"progress {progress}";
    }

    public class ProgressBar : View { public ProgressBar(Context context) : base(context) { } public bool Indeterminate { get; set; } }

    public class ImageView : View
    {
        public enum ScaleType { CenterInside, FitXy }
        public ImageView(Context context) : base(context) { }
        public Bitmap Bitmap { get; private set; }
        public void SetImageBitmap(Bitmap b) => Bitmap = b;
        /// <summary>
        /// Resource images are ignored here; Bitmap keeps its earlier value.
        /// </summary>
        public void SetImageResource(int r) { }
        public void SetScaleType(ScaleType s) { }
        public void SetAdjustViewBounds(bool b) { }
        internal override string Describe() => Bitmap == null ? null : $"image {Bitmap.Width}x{Bitmap.Height}";
    }
    public class ImageButton : ImageView { public ImageButton(Context context) : base(context) { } }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int w, int h) { Width = w; Height = h; }
            public LayoutParams(ViewGroup.LayoutParams p) { Width = p.Width; Height = p.Height; }
            public void SetMargins(int l, int t, int r, int b) { }
        }
    }
    public class LinearLayout : ViewGroup { public LinearLayout(Context context) : base(context) { } }
    public class RelativeLayout : ViewGroup { public RelativeLayout(Context context) : base(context) { } }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        internal event Action Changed;
        public abstract int Count { get; }
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual object ItemAt(int position) => null;
        public void NotifyDataSetChanged() => Changed?.Invoke();
    }
    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
        public override object ItemAt(int position) => this[position];
    }

    public class ArrayAdapter<T> : BaseAdapter<T>
    {
        readonly Context context; readonly IList<T> items;
        public ArrayAdapter(Context context, int layout, IList<T> items) { this.context = context; this.items = items; }
        public override int Count => items.Count;
        public override T this[int position] => items[position];
        public override long GetItemId(int position) => position;
        /// <summary>
        /// The layout argument and convertView are ignored. Every row is a new TextView with id
        /// Text1 showing the item's ToString().
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent) =>
            new TextView(context) { Id = Android.Resource.Id.Text1, Text = items[position]?.ToString() };
    }

    public class ItemClickEventArgs : EventArgs { public int Position { get; set; } public View View { get; set; } }

    /// <summary>A list or grid: its rows are the adapter's views, built again when the data changes.</summary>
    public class AbsListView : ViewGroup
    {
        BaseAdapter adapter;
        public AbsListView(Context context) : base(context) { }
        public BaseAdapter Adapter
        {
            get => adapter;
            set { adapter = value; adapter.Changed += Refresh; Refresh(); }
        }
        public event EventHandler<ItemClickEventArgs> ItemClick;
        public object GetItemAtPosition(int position) => adapter.ItemAt(position);
        void Refresh()
        {
            var old = children.ToList();
            children.Clear();
            for (int i = 0; i < adapter.Count; i++)
                children.Add(adapter.GetView(i, i < old.Count ? old[i] : null, this));
        }
        /// <summary>A finger tapping row N.</summary>
        public void TapItem(int position)
        {
            var row = children[position];
            if (ItemClick != null) ItemClick(this, new ItemClickEventArgs { Position = position, View = row });
            else row.PerformClick();
        }
    }
    public class ListView : AbsListView { public ListView(Context context) : base(context) { } }
    public class GridView : AbsListView { public GridView(Context context) : base(context) { } }
}
namespace Android.Support.V4.View
{
    using Android.Views;
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public abstract bool IsViewFromObject(View view, Java.Lang.Object objectValue);
        public virtual Java.Lang.Object InstantiateItem(View container, int position) => null;
        public virtual void DestroyItem(View container, int position, Java.Lang.Object objectValue) { }
    }
    /// <summary>Shows every page of its adapter.</summary>
    public class ViewPager : ViewGroup
    {
        PagerAdapter adapter;
        public ViewPager(Context context) : base(context) { }
        public PagerAdapter Adapter
        {
            get => adapter;
            // Every page is instantiated at once when the adapter is set, and the returned objects
            // are not kept. Android creates only the current page and its neighbours.
            set { adapter = value; for (int i = 0; i < adapter.Count; i++) adapter.InstantiateItem(this, i); }
        }
    }
}
namespace Android.Support.V4.Widget
{
    using Android.Views;
    public static class GravityCompat { public const int Start = 0x800003; }
    public class DrawerLayout : ViewGroup
    {
        public interface IDrawerListener { }
        public DrawerLayout(Context context) : base(context) { }
        public bool Open { get; set; }
        public void AddDrawerListener(IDrawerListener l) { }
        /// <summary>
        /// The gravity is ignored here: one Open flag stands for every drawer.
        /// </summary>
        public bool IsDrawerOpen(int gravity) => Open;
        public void CloseDrawer(int gravity) => Open = false;
    }
}
namespace Android.Support.V4.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity a, string[] permissions, int code) => a.RequestPermissions(permissions, code);
    }
}
namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Android.Content.PM.Permission CheckSelfPermission(Context c, string p) => c.CheckSelfPermission(p);
    }
}
namespace Android.Support.V7.App
{
    public class AppCompatActivity : Activity
    {
        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar t) { }
    }
    public class ActionBarDrawerToggle : Java.Lang.Object, Android.Support.V4.Widget.DrawerLayout.IDrawerListener
    {
        public ActionBarDrawerToggle(Activity a, Android.Support.V4.Widget.DrawerLayout d, Android.Support.V7.Widget.Toolbar t, int open, int close) { }
        public void SyncState() { }
    }
}
namespace Android.Support.V7.Widget
{
    public class Toolbar : Android.Views.ViewGroup { public Toolbar(Context context) : base(context) { } }
}
namespace Android.Support.Design.Widget
{
    using Android.Views;
    public class FloatingActionButton : Android.Widget.ImageButton { public FloatingActionButton(Context context) : base(context) { } }
    public class NavigationView : ViewGroup
    {
        public interface IOnNavigationItemSelectedListener { bool OnNavigationItemSelected(IMenuItem item); }
        IOnNavigationItemSelectedListener listener;
        public NavigationView(Context context) : base(context) { }
        internal View Header;
        internal readonly List<MenuItem> Items = new List<MenuItem>();
        public View GetHeaderView(int index) => Header;
        public override IEnumerable<View> Children() => Header == null ? children : children.Prepend(Header);
        public void SetNavigationItemSelectedListener(IOnNavigationItemSelectedListener l) => listener = l;
        internal override string Describe() => "menu: " + string.Join(", ", Items.Select(i => Android.Host.NameOf(i.ItemId)?.Split('/')[1]));
        /// <summary>A finger choosing a drawer item.</summary>
        public bool Select(int id) => listener.OnNavigationItemSelected(Items.First(i => i.ItemId == id));
    }
}
