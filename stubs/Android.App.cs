// Stand-in for Mono.Android's Android.App and Android.Content: Application, Activity (lifecycle, results, permissions,
// content views, menus, back key), ListActivity, TabActivity, Service, dialogs, Context, Intent, receivers,
// assets and resources. The lifecycle itself is driven by Stubs.Device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using Stubs;

namespace Android
{
    public sealed class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    public enum LaunchMode { SingleTop = 1 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
}

namespace Android.Content.Res
{
    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();

        /// <summary>
        /// Reads a file on disk through Device.AssetPath, unlike Android, which reads assets packed
        /// in the APK.
        /// </summary>
        public Stream Open(string fileName) => File.OpenRead(Device.AssetPath(fileName));
    }

    public class Resources : Java.Lang.Object
    {
        public static Resources System { get; } = new Resources();

        /// <summary>
        /// Only Density is filled in. Width, height and the other metrics keep their defaults,
        /// unlike Android, which fills them from the display.
        /// </summary>
        public Android.Util.DisplayMetrics DisplayMetrics => new Android.Util.DisplayMetrics { Density = Device.Density };

        public int GetIdentifier(string name, string defType, string defPackage) =>
            Device.ResourceId(char.ToUpperInvariant(defType[0]) + defType.Substring(1), name);

        public Drawable GetDrawable(int id)
        {
            var file = Device.ResourceFile("drawable", Device.ResourceName("Drawable", id));
            var bitmap = file == null ? null : Android.Graphics.BitmapFactory.DecodeFile(file);
            if (bitmap == null)
                throw new FileNotFoundException("Resource ID #0x" + id.ToString("x") + " has no drawable in Resources/drawable*");
            return new BitmapDrawable(bitmap);
        }
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { ReorderToFront = 0x20000 }

    public sealed class ClipData { }

    public interface IDialogInterface : Android.Runtime.IJavaObject
    {
        void Dismiss();
    }

    public interface IDialogInterfaceOnDismissListener : Android.Runtime.IJavaObject
    {
        void OnDismiss(IDialogInterface dialog);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }

        public int Which { get; }
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string LocationService = "location";
        public const string SensorService = "sensor";
        public const string NotificationService = "notification";

        public virtual AssetManager Assets => AssetManager.Instance;
        public virtual Resources Resources => Resources.System;
        public virtual string PackageName => Device.PackageName;
        public virtual Context ApplicationContext => Android.App.Application.Context;

        public virtual Java.Lang.Object GetSystemService(string name) => Device.GetSystemService(name);

        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            var dir = Path.Combine(Device.DataDir, "Android", "data", PackageName, "files", type ?? "");
            Directory.CreateDirectory(dir);
            return new Java.IO.File(dir);
        }

        public virtual void StartActivity(Intent intent) => Device.Post(() => Device.Launch(this, intent, -1));

        public virtual void StartService(Intent service) => Device.Post(() => Device.StartService(service));
    }

    public class ContextWrapper : Context { }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        internal Type ComponentType;
        internal readonly Dictionary<string, object> Extras = new Dictionary<string, object>();

        public Intent() { }
        public Intent(Context packageContext, Type type) { ComponentType = type; }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public ActivityFlags Flags { get; set; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, int[] value) => Put(name, value);

        Intent Put(string name, object value)
        {
            Extras[name] = value;
            return this;
        }

        // Extras typed on the device console arrive as text; they read as the type asked for.
        public string GetStringExtra(string name) => Extras.TryGetValue(name, out var v) ? v as string : null;

        public int GetIntExtra(string name, int defaultValue) =>
            Extras.TryGetValue(name, out var v) && (v is int || v is string s && int.TryParse(s, out _)) ? Convert.ToInt32(v) : defaultValue;

        public int[] GetIntArrayExtra(string name) => Extras.TryGetValue(name, out var v) ? v as int[] : null;

        public bool GetBooleanExtra(string name, bool defaultValue) =>
            Extras.TryGetValue(name, out var v) && (v is bool || v is string s && bool.TryParse(s, out _)) ? Convert.ToBoolean(v) : defaultValue;

        public override string ToString() =>
            (ComponentType?.Name ?? Action) + (Extras.Count == 0 ? "" : " {" + string.Join(", ", Extras.Select(e => e.Key + "=" + e.Value)) + "}");
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action) { Action = action; }

        internal string Action { get; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute { }
}

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public string Theme { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; } = ScreenOrientation.Unspecified;
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public Type ParentActivity { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { }

    public class Application : ContextWrapper
    {
        public Application() { }
        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

        /// <summary>The running app's Application object.</summary>
        public static Context Context => Device.App ?? (Device.App = new Application());

        public virtual void OnCreate() { }
    }

    public class Activity : ContextWrapper
    {
        enum State { New, Created, Started, Resumed, Paused, Stopped, Destroyed }

        State state;
        View content;
        internal Activity Caller;
        internal Activity Parent;
        internal int RequestCode = -1;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        internal Menu Menu;

        public virtual Intent Intent { get; set; } = new Intent();
        public Application Application => (Application)global::Android.App.Application.Context;
        public LayoutInflater LayoutInflater => new LayoutInflater(this);
        public MenuInflater MenuInflater => new MenuInflater();
        internal bool IsFinishing { get; private set; }
        internal string Label => GetType().GetCustomAttribute<ActivityAttribute>()?.Label ?? GetType().Name;
        internal bool IsResumed => state == State.Resumed;
        internal View ContentView => content;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults) { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        public virtual bool OnKeyDown([Android.Runtime.GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (keyCode != Keycode.Back)
                return false;
            OnBackPressed();
            return true;
        }

        public virtual void OnBackPressed() => Finish();

        public virtual void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID, null));

        public virtual void SetContentView(View view)
        {
            content = view;
            if (IsResumed)
                Show();
        }

        public T FindViewById<T>(int id) where T : View => content?.FindViewById<T>(id);

        public void RunOnUiThread(Action action) => Device.RunOnUi(action);

        public override void StartActivity(Intent intent) => Device.Post(() => Device.Launch(this, intent, -1));

        public void StartActivityForResult(Intent intent, int requestCode) => Device.Post(() => Device.Launch(this, intent, requestCode));

        public void SetResult(Result resultCode) => SetResult(resultCode, null);

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public void Finish()
        {
            if (Parent != null)
            {
                Parent.Finish();
                return;
            }
            IsFinishing = true;
            Device.Post(() => Device.Finish(this));
        }

        public Permission CheckSelfPermission(string permission) => Device.Granted.Contains(permission) ? Permission.Granted : Permission.Denied;

        public void RequestPermissions(string[] permissions, int requestCode) => Device.RunOnUi(() => Device.RequestPermissions(this, permissions, requestCode));

        // ---- driven by Stubs.Device ----

        internal void PerformCreate()
        {
            state = State.Created;
            // The saved state is always null here, unlike Android, which passes the saved Bundle
            // when an activity is re-created.
            OnCreate(null);
        }

        internal void PerformResume()
        {
            // A stopped activity is started again without any OnRestart call, unlike Android,
            // which calls onRestart before onStart.
            if (state == State.Created || state == State.Stopped)
                OnStart();
            OnResume();
            state = State.Resumed;
            if (Parent == null)
                Device.Print("== " + Label + " (" + GetType().Name + ")" + (Intent.Extras.Count > 0 ? " " + Intent : "") + " ==");
            if (Menu == null)
            {
                Menu = new Menu();
                OnCreateOptionsMenu(Menu);
            }
            Show();
        }

        internal void PerformPause()
        {
            if (state != State.Resumed)
                return;
            OnPause();
            state = State.Paused;
        }

        internal void PerformStop()
        {
            if (state != State.Started && state != State.Paused)
                return;
            OnStop();
            state = State.Stopped;
        }

        internal void PerformDestroy()
        {
            // The window's surface goes (its render thread stops) before the activity is destroyed.
            (content as OpenTK.Platform.Android.AndroidGameView)?.Detach();
            OnDestroy();
            state = State.Destroyed;
        }

        internal void DeliverResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        /// <summary>Prints what the screen shows and puts a GL view in its window.</summary>
        internal virtual void Show()
        {
            if (content is OpenTK.Platform.Android.AndroidGameView gl)
                gl.Attach(Label);
            else if (content != null)
                foreach (var line in content.Describe())
                    Device.Print("  " + line);
            Menu?.PrintItems();
        }
    }

    public class ListActivity : Activity
    {
        IListAdapter adapter;
        ListView list;
        readonly List<View> rows = new List<View>();

        public IListAdapter ListAdapter
        {
            get => adapter;
            set
            {
                if (adapter is BaseAdapter old)
                    old.Changed -= Changed;
                adapter = value;
                if (adapter is BaseAdapter now)
                    now.Changed += Changed;
                Changed();
            }
        }

        public ListView ListView => list ?? (list = new ListView(this));

        protected virtual void OnListItemClick(ListView l, View v, int position, long id) { }

        void Changed()
        {
            if (IsResumed)
                Device.RunOnUi(PrintRows);
        }

        internal override void Show()
        {
            base.Show();
            PrintRows();
        }

        void PrintRows()
        {
            if (adapter == null)
                return;
            Device.Print("  list (" + adapter.Count + " rows, item N, check N):");
            // Row views are kept and handed back to the adapter, as a ListView recycles them.
            for (int i = 0; i < adapter.Count; i++)
            {
                var row = adapter.GetView(i, i < rows.Count ? rows[i] : null, ListView);
                if (i < rows.Count)
                    rows[i] = row;
                else
                    rows.Add(row);
                Device.Print("  [" + i + "] " + string.Join(" | ", row.Describe()));
            }
            rows.RemoveRange(adapter.Count, rows.Count - adapter.Count);
        }

        /// <summary>Ticks or unticks the shown check box of a row.</summary>
        internal void Check(int position)
        {
            var box = position >= 0 && position < rows.Count
                ? rows[position].Tree().OfType<CompoundButton>().FirstOrDefault(b => b.Visibility == ViewStates.Visible) : null;
            if (box == null)
            {
                Device.Print("(row " + position + " shows no check box)");
                return;
            }
            box.Checked = !box.Checked;
            Device.Print("  [" + position + "] " + string.Join(" | ", rows[position].Describe()));
        }

        internal void Click(int position)
        {
            if (adapter == null || position < 0 || position >= adapter.Count)
            {
                Device.Print("(no list row " + position + ")");
                return;
            }
            OnListItemClick(ListView, position < rows.Count ? rows[position] : adapter.GetView(position, null, ListView), position, adapter.GetItemId(position));
        }
    }

    public class ActivityGroup : Activity { }

    public class TabActivity : ActivityGroup
    {
        TabHost host;

        public TabHost TabHost => host ?? (host = new TabHost(this));

        internal override void Show()
        {
            base.Show();
            host?.Show();
        }
    }

    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate() { }

        public virtual StartCommandResult OnStartCommand(Intent intent, [Android.Runtime.GeneratedEnum] StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy() { }

        public void StopSelf() => Device.RunOnUi(() => Device.StopService(this));
    }

    [Flags]
    public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

    public enum StartCommandResult { Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }

    // Dialogs are printed with numbered buttons; the console's "dialog N" presses one.
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        internal string Title, Message;
        internal readonly List<KeyValuePair<string, EventHandler<DialogClickEventArgs>>> Buttons = new List<KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();
        internal IDialogInterfaceOnDismissListener DismissListener;
        internal bool Cancelable = true;
        internal View View;

        public Dialog(Context context) { }

        public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => DismissListener = listener;

        public virtual void Show() => Device.RunOnUi(() =>
        {
            Device.Dialogs.Add(this);
            Device.Print("dialog: " + Title + (string.IsNullOrEmpty(Message) ? "" : " - " + Message) +
                (View is ImageView image && image.Bitmap != null ? " (image " + image.Bitmap.Width + "x" + image.Bitmap.Height + ")" : "") +
                string.Concat(Buttons.Select((b, i) => "  [" + (i + 1) + "] " + b.Key)));
        });

        public virtual void Dismiss() => Device.RunOnUi(() =>
        {
            if (!Device.Dialogs.Remove(this))
                return;
            DismissListener?.OnDismiss(this);
        });

        internal void Press(int number)
        {
            if (number < 1 || number > Buttons.Count)
            {
                Device.Print("(the dialog has no button " + number + ")");
                return;
            }
            var button = Buttons[number - 1];
            // Which is minus the button number: positive gives -1 and negative gives -2, as on
            // Android, when both buttons are set. With only a negative button, it becomes button 1
            // and reports -1, unlike Android's -2.
            button.Value?.Invoke(this, new DialogClickEventArgs(-number));
            Dismiss();
        }
    }

    public class AlertDialog : Dialog
    {
        public AlertDialog(Context context) : base(context) { }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog;

            public Builder(Context context) { dialog = new AlertDialog(context); }

            public Builder SetTitle(string title) => Set(() => dialog.Title = title);
            public Builder SetMessage(string message) => Set(() => dialog.Message = message);
            public Builder SetCancelable(bool cancelable) => Set(() => dialog.Cancelable = cancelable);
            public Builder SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => Set(() => dialog.DismissListener = listener);
            public Builder SetView(View view) => Set(() => dialog.View = view);

            // Buttons show in the order positive, negative.
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) =>
                Set(() => dialog.Buttons.Insert(0, new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler)));

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) =>
                Set(() => dialog.Buttons.Add(new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler)));

            /// <summary>
            /// Every call returns the same dialog object, unlike Android, which builds a new dialog
            /// on each Create.
            /// </summary>
            public AlertDialog Create() => dialog;

            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }

            Builder Set(Action action)
            {
                action();
                return this;
            }
        }
    }

    // The spinner: printed when shown and when hidden.
    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context) { }

        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate)
        {
            var dialog = new ProgressDialog(context) { Title = title, Message = message };
            dialog.Show();
            return dialog;
        }

        /// <summary>
        /// Not added to Device.Dialogs, so the console can't press it. Dismiss prints each time it
        /// is called, even if the spinner was never shown.
        /// </summary>
        public override void Show() => Device.Print("spinner: " + Title + (string.IsNullOrEmpty(Message) ? "" : " " + Message));

        public override void Dismiss() => Device.Print("spinner: hidden");
    }

    // Notifications are printed with numbered actions when posted, and when removed; the console's "notification N"
    // presses action N of the last one posted.
    public class Notification : Java.Lang.Object
    {
        internal string Title, Text;
        internal readonly List<KeyValuePair<string, PendingIntent>> Actions = new List<KeyValuePair<string, PendingIntent>>();

        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context) { }

            public Builder SetContentTitle(string title) => Set(() => notification.Title = title);
            public Builder SetContentText(string text) => Set(() => notification.Text = text);
            /// <summary>
            /// The icon is ignored, so a notification without one still posts here, unlike Android,
            /// which rejects a notification with no valid small icon.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetOngoing(bool ongoing) => this;
            public Builder AddAction(int icon, string title, PendingIntent intent) =>
                Set(() => notification.Actions.Add(new KeyValuePair<string, PendingIntent>(title, intent)));

            public Notification Build() => notification;

            Builder Set(Action action)
            {
                action();
                return this;
            }
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        readonly Dictionary<int, Notification> shown = new Dictionary<int, Notification>();
        Notification last;

        public void Notify(int id, Notification notification) => Device.RunOnUi(() =>
        {
            shown[id] = last = notification;
            Device.Print("notification: " + notification.Title + " - " + notification.Text +
                string.Concat(notification.Actions.Select((a, i) => "  [" + (i + 1) + "] " + a.Key)));
        });

        public void Cancel(int id) => Device.RunOnUi(() =>
        {
            if (!shown.TryGetValue(id, out var notification))
                return;
            shown.Remove(id);
            if (last == notification)
                last = null;
            Device.Print("notification removed: " + notification.Title);
        });

        internal void Press(int number)
        {
            if (last == null || number < 1 || number > last.Actions.Count)
                Device.Print(last == null ? "(no notification is shown)" : "(the notification has no action " + number + ")");
            else
                last.Actions[number - 1].Value.Send();
        }
    }

    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 0x8000000 }

    // A broadcast to a receiver class: the receiver is made and its OnReceive called on the main thread.
    public sealed class PendingIntent : Java.Lang.Object
    {
        readonly Context context;
        readonly Intent intent;

        PendingIntent(Context context, Intent intent)
        {
            this.context = context;
            this.intent = intent;
        }

        /// <summary>
        /// requestCode and flags are ignored and each call wraps its own intent. On Android,
        /// PendingIntents with an equal intent and request code share one token, and UpdateCurrent
        /// replaces that token's extras.
        /// </summary>
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent);

        internal void Send() => Device.Post(() => ((BroadcastReceiver)Device.Create(intent.ComponentType)).OnReceive(context, intent));
    }
}
