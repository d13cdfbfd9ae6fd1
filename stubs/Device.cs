// Stand-in for the Android device and OS behind Mono.Android: the main (UI) thread and its looper, the activity
// stack and lifecycle, services, permissions, dialogs, notifications, the app's resources (from the Resource class and
// 001_App3/Resources) and assets, its data folder (LocalApplicationData), and the screen the user reads (printed lines).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace Stubs
{
    public static class Device
    {
        public static int ScreenWidth = 480;
        public static int ScreenHeight = 800;
        public static float Density = 2f;
        public static bool Connected = true;

        /// <summary>The app's project folder, holding Assets/ and Resources/ (found from the app assembly when unset).</summary>
        public static string AppDir;
        /// <summary>The device's external storage.</summary>
        public static string DataDir = Path.Combine(Path.GetTempPath(), "android-device");
        public static Assembly AppAssembly;
        public static Application App;

        public static readonly List<string> Lines = new List<string>();
        public static readonly List<Exception> Errors = new List<Exception>();
        public static readonly List<Activity> Stack = new List<Activity>();
        public static readonly HashSet<string> Granted = new HashSet<string>();
        internal static readonly List<Dialog> Dialogs = new List<Dialog>();

        // ---- the main thread ----

        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static readonly Thread ui;
        static int busy, pending;

        static Device()
        {
            ui = new Thread(Loop) { IsBackground = true, Name = "main" };
            ui.Start();
        }

        public static bool IsUiThread => Thread.CurrentThread == ui;

        public static void Post(Action action)
        {
            Interlocked.Increment(ref busy);
            queue.Add(action);
        }

        public static void RunOnUi(Action action)
        {
            if (IsUiThread)
                action();
            else
                Post(action);
        }

        /// <summary>Runs the action on the main thread and waits for it.</summary>
        public static void Invoke(Action action)
        {
            if (IsUiThread)
            {
                action();
                return;
            }
            var done = new ManualResetEventSlim();
            Exception error = null;
            Post(() =>
            {
                try { action(); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            });
            done.Wait();
            if (error != null)
                throw new TargetInvocationException(error);
        }

        /// <summary>Work in progress off the main thread (page loads) that WaitIdle waits for.</summary>
        internal static void BeginWork() => Interlocked.Increment(ref pending);
        internal static void EndWork() => Interlocked.Decrement(ref pending);

        public static bool WaitIdle(int timeoutMs = 10000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            int quiet = 0;
            while (DateTime.Now < end)
            {
                quiet = Volatile.Read(ref busy) == 0 && Volatile.Read(ref pending) == 0 ? quiet + 1 : 0;
                if (quiet >= 3)
                    return true;
                Thread.Sleep(10);
            }
            return false;
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainContext());
            foreach (var action in queue.GetConsumingEnumerable())
            {
                // An exception thrown by a posted action is recorded and printed, and the loop
                // goes on to the next action; on Android an uncaught exception on the main thread
                // ends the app's process.
                try { action(); }
                catch (Exception e) { Fatal(e); }
                Interlocked.Decrement(ref busy);
            }
        }

        // Awaits in code that runs on the main thread come back to it, as on Android.
        sealed class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Device.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }

        // ---- what the user sees ----

        public static void Print(string line)
        {
            lock (Lines)
                Lines.Add(line);
            Console.WriteLine(line);
        }

        public static void Fatal(Exception e)
        {
            if (e is TargetInvocationException && e.InnerException != null)
                e = e.InnerException;
            lock (Errors)
                Errors.Add(e);
            Print("FATAL EXCEPTION (the app would close): " + e);
        }

        // ---- the app ----

        public static string PackageName => (AppAssembly?.GetName().Name ?? "app").ToLowerInvariant();

        /// <summary>Loads the app: finds its folder, creates its [Application] class and calls OnCreate.</summary>
        public static void Boot(Assembly app)
        {
            AppAssembly = app;
            // Mono.Android's runtime makes the app's XDG data folder (files/.local/share: LocalApplicationData) at start.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            if (AppDir == null)
            {
                var dir = new DirectoryInfo(Path.GetDirectoryName(app.Location));
                while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "Assets")) && !Directory.Exists(Path.Combine(dir.FullName, "Resources")))
                    dir = dir.Parent;
                AppDir = dir?.FullName ?? Path.GetDirectoryName(app.Location);
            }
            Post(() =>
            {
                var type = app.GetTypes().FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && t.IsDefined(typeof(ApplicationAttribute), false));
                App = type == null ? new Application() : (Application)Create(type);
                App.OnCreate();
            });
            WaitIdle();
        }

        /// <summary>The activity marked [Activity(MainLauncher = true)].</summary>
        public static Type LauncherActivity => AppAssembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

        internal static object Create(Type type)
        {
            var plain = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (plain != null)
                return plain.Invoke(null);
            return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer }, null);
        }

        /// <summary>The app's Resource.&lt;kind&gt; constants (Resource.designer.cs), by name and by id.</summary>
        static readonly Dictionary<string, Dictionary<string, int>> resources = new Dictionary<string, Dictionary<string, int>>();

        static Dictionary<string, int> ResourceTable(string kind)
        {
            lock (resources)
            {
                if (!resources.TryGetValue(kind, out var table))
                {
                    table = new Dictionary<string, int>();
                    var type = AppAssembly?.GetTypes().FirstOrDefault(t => t.Name == kind && t.DeclaringType?.Name == "Resource");
                    if (type != null)
                        foreach (var f in type.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                            table[f.Name] = (int)f.GetValue(null);
                    resources[kind] = table;
                }
                return table;
            }
        }

        public static int ResourceId(string kind, string name) => ResourceTable(kind).TryGetValue(name, out var id) ? id : 0;

        public static string ResourceName(string kind, int id) => ResourceTable(kind).FirstOrDefault(p => p.Value == id).Key;

        /// <summary>A file of the app's Resources/&lt;folder&gt;*/ directories (drawable, drawable-hdpi, ...) by name without extension.</summary>
        public static string ResourceFile(string folder, string name)
        {
            var root = Path.Combine(AppDir ?? ".", "Resources");
            if (name == null || !Directory.Exists(root))
                return null;
            return Directory.GetDirectories(root, folder + "*").OrderBy(d => d.Length)
                .SelectMany(d => Directory.GetFiles(d, name + ".*")).FirstOrDefault();
        }

        public static string AssetPath(string name) => Path.Combine(AppDir ?? ".", "Assets", name);

        // ---- activities ----

        public static Activity Top => Stack.LastOrDefault();

        /// <summary>The activity taking input: the top one, or the shown tab of a TabActivity.</summary>
        public static Activity Focused => (Top as TabActivity)?.TabHost.CurrentActivity ?? Top;

        internal static void Launch(Context from, Intent intent, int requestCode)
        {
            var type = intent.ComponentType;
            // An intent with no activity class is only printed and nothing starts; Android instead
            // hands it to another app that matches it, and throws ActivityNotFoundException when
            // none does.
            if (type == null)
            {
                Print("(opens another app: " + intent.Action + " " + intent.Data + ")");
                return;
            }
            var top = Top;
            var existing = (intent.Flags & ActivityFlags.ReorderToFront) != 0 ? Stack.LastOrDefault(a => a.GetType() == type) : null;
            if (existing == null && top != null && top.GetType() == type && type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode == LaunchMode.SingleTop)
                existing = top;
            if (existing != null)
            {
                // When the activity found is already on top, nothing happens and the new intent is
                // dropped. When a ReorderToFront brings an older one forward, it keeps its old
                // Intent. On Android both cases pass the new intent to the activity's onNewIntent.
                if (existing == top)
                    return;
                top?.PerformPause();
                Stack.Remove(existing);
                Stack.Add(existing);
                existing.PerformResume();
                top?.PerformStop();
                return;
            }
            var activity = (Activity)Create(type);
            activity.Intent = intent;
            activity.Caller = from as Activity;
            activity.RequestCode = requestCode;
            top?.PerformPause();
            Stack.Add(activity);
            activity.PerformCreate();
            if (activity.IsFinishing)
                return;
            activity.PerformResume();
            top?.PerformStop();
        }

        internal static void Finish(Activity activity)
        {
            if (!Stack.Contains(activity))
                return;
            bool wasTop = activity == Top;
            activity.PerformPause();
            Stack.Remove(activity);
            if (activity.Caller != null && activity.RequestCode >= 0 && Stack.Contains(activity.Caller))
                activity.Caller.DeliverResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
            if (wasTop)
            {
                if (Top != null)
                    Top.PerformResume();
                else
                    Print("(the app has no more activities: back on the home screen)");
            }
            activity.PerformStop();
            activity.PerformDestroy();
        }

        // ---- services ----

        static readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
        static int startId;

        /// <summary>
        /// The service's OnCreate and OnStartCommand run at once, inside this call and on the
        /// calling thread. Android queues them on the main thread, to run after startService has
        /// returned.
        /// </summary>
        internal static void StartService(Intent intent)
        {
            var type = intent.ComponentType;
            if (type == null)
                return;
            if (!services.TryGetValue(type, out var service))
            {
                service = (Service)Create(type);
                services[type] = service;
                service.OnCreate();
            }
            service.OnStartCommand(intent, 0, ++startId);
        }

        internal static void StopService(Service service)
        {
            if (services.Remove(service.GetType()))
                service.OnDestroy();
        }

        // ---- permissions ----

        static Activity asking;
        static string[] asked;
        static int askedCode;

        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            if (permissions.All(Granted.Contains))
            {
                Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray()));
                return;
            }
            asking = activity;
            asked = permissions;
            askedCode = requestCode;
            Print("permission asked: " + string.Join(", ", permissions) + "  (permission grant|deny)");
        }

        internal static void AnswerPermission(bool grant)
        {
            if (asked == null)
            {
                Print("(no permission is being asked)");
                return;
            }
            var permissions = asked;
            asked = null;
            if (grant)
                Granted.UnionWith(permissions);
            asking.OnRequestPermissionsResult(askedCode, permissions,
                permissions.Select(p => Granted.Contains(p) ? Permission.Granted : Permission.Denied).ToArray());
        }

        // ---- system services ----

        static readonly Dictionary<string, Java.Lang.Object> systemServices = new Dictionary<string, Java.Lang.Object>();

        internal static Java.Lang.Object GetSystemService(string name)
        {
            lock (systemServices)
            {
                if (!systemServices.TryGetValue(name, out var service))
                {
                    service = name == Context.LocationService ? new Android.Locations.LocationManager()
                        : name == Context.SensorService ? new Android.Hardware.SensorManager()
                        : name == Context.NotificationService ? (Java.Lang.Object)new NotificationManager() : null;
                    systemServices[name] = service;
                }
                return service;
            }
        }
    }
}
