// The device console (stand-in for the phone's screen and the user's hands): the program's start. It loads the app
// assembly, starts it as Android does (the [Application] class, then the MainLauncher activity), prints what the
// screen shows, and reads commands from standard input. Tests call the same commands in-process with Execute.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.Content.PM;
using Android.Content;
using Android.Hardware;
using Android.Locations;
using Android.Views;
using Android.Webkit;
using OpenTK.Platform.Android;

namespace Stubs
{
    public static class DeviceConsole
    {
        const string Help = @"commands:
  start ACTIVITY [key=value ...]   start an activity of the app, with extras
  tap X Y | drag X1 Y1 X2 Y2      touch the GL view (pixels)
  pinch X Y FROM TO               two fingers around X,Y, from FROM to TO pixels apart
  rotate X Y DEGREES              two fingers around X,Y, turning by DEGREES
  back | item N | check N | tab N | menu ID | dialog N
  turn                            turn the phone a quarter (portrait <-> landscape)
  js METHOD ARGS                  call the page's JS bridge object
  submit [NAME=VALUE ...]         fill in the page's form and send it
  permission grant|deny | net on|off
  notification N                  press action N of the last notification posted
  gps LAT LNG [SPEED] | sensor accel|mag X Y Z | sensor heading DEGREES
  scan FILE                       show the camera an image
  shot FILE.png                   save the GL frame
  wait MS | help | quit";

        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static bool Quit { get; private set; }

        /// <summary>The activity on the screen (for a TabActivity, the shown tab's).</summary>
        public static Activity CurrentActivity => Device.Focused;

        /// <summary>Everything printed so far.</summary>
        public static IReadOnlyList<string> Lines
        {
            get
            {
                lock (Device.Lines)
                    return Device.Lines.ToList();
            }
        }

        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: mono Stubs.exe PATH/App3.Droid.dll   (under xvfb-run for GL views)\n" + Help);
                return 2;
            }
            Start(Assembly.LoadFrom(Path.GetFullPath(args[0])));
            string line;
            while (!Quit && (line = Console.ReadLine()) != null)
                Execute(line);
            return 0;
        }

        /// <summary>Boots the app and starts its launcher activity (once per process, as on a phone).</summary>
        public static void Start(Assembly app)
        {
            if (Device.AppAssembly == app)
                return;
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                var name = new AssemblyName(e.Name).Name;
                var loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
                if (loaded != null)
                    return loaded;
                var dir = Path.GetDirectoryName(app.Location);
                var file = new[] { ".dll", ".exe" }.Select(x => Path.Combine(dir, name + x)).FirstOrDefault(File.Exists);
                return file == null ? null : Assembly.LoadFrom(file);
            };
            Device.Boot(app);
            var launcher = Device.LauncherActivity;
            if (launcher == null)
                Device.Print("(the app has no [Activity(MainLauncher = true)])");
            else
                Device.Post(() => Device.Launch(Device.App, new Intent(Device.App, launcher), -1));
            Device.WaitIdle();
        }

        /// <summary>Runs one console command and returns the lines it printed (waiting until the device is idle).</summary>
        public static IReadOnlyList<string> Execute(string command)
        {
            int before = Lines.Count;
            try
            {
                Run(Tokens(command));
            }
            catch (TargetInvocationException e)
            {
                Device.Fatal(e.InnerException);
            }
            catch (Exception e)
            {
                Device.Print("error: " + e.Message);
            }
            Device.WaitIdle();
            return Lines.Skip(before).ToList();
        }

        static List<string> Tokens(string line) =>
            Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Cast<Match>().Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();

        static float F(string s) => float.Parse(s, Inv);

        static void Run(List<string> t)
        {
            if (t.Count == 0)
                return;
            var a = t.Skip(1).ToList();
            switch (t[0])
            {
                case "start": StartActivity(a[0], a.Skip(1)); break;
                case "tap": Touch(F(a[0]), F(a[1]), F(a[0]), F(a[1]), 0); break;
                case "drag": Touch(F(a[0]), F(a[1]), F(a[2]), F(a[3]), 10); break;
                case "pinch": TwoFingers(F(a[0]), F(a[1]), F(a[2]) / 2, F(a[3]) / 2, 0, 0); break;
                case "rotate": TwoFingers(F(a[0]), F(a[1]), 100, 100, 0, F(a[2])); break;
                case "back": Device.Invoke(Back); break;
                case "turn": Device.Invoke(Turn); break;
                case "js": Js(a[0], a.Skip(1).ToList()); break;
                case "submit": Submit(a); break;
                case "item": var list = Screen<ListActivity>(Device.Focused, "no list"); Device.Invoke(() => list.Click(int.Parse(a[0]))); break;
                case "check": var rows = Screen<ListActivity>(Device.Focused, "no list"); Device.Invoke(() => rows.Check(int.Parse(a[0]))); break;
                case "tab": var tabs = Screen<TabActivity>(Device.Top, "no tabs"); Device.Invoke(() => tabs.TabHost.CurrentTab = int.Parse(a[0])); break;
                case "menu": Device.Invoke(() => Menu(a[0])); break;
                case "dialog": var dialog = Screen<Dialog>(Device.Dialogs.LastOrDefault(), "no dialog"); Device.Invoke(() => dialog.Press(int.Parse(a[0]))); break;
                case "notification": Device.Invoke(() => ((NotificationManager)Device.GetSystemService(Context.NotificationService)).Press(int.Parse(a[0]))); break;
                case "permission": Device.Invoke(() => Device.AnswerPermission(a[0] == "grant")); break;
                case "gps": Gps(a); break;
                case "sensor": Sensor(a); break;
                case "net": Device.Connected = a[0] == "on"; Device.Print("network " + (Device.Connected ? "on" : "off")); break;
                case "scan": Scan(a[0]); break;
                case "shot": Shot(a[0]); break;
                case "wait": Thread.Sleep(int.Parse(a[0])); break;
                case "help": Device.Print(Help); break;
                case "quit": Quit = true; break;
                default: Device.Print("unknown command " + t[0] + " (help lists them)"); break;
            }
        }

        static T Screen<T>(object shown, string what) where T : class =>
            shown as T ?? throw new InvalidOperationException("(the screen shows " + what + ")");

        static void StartActivity(string name, IEnumerable<string> extras)
        {
            var type = Device.AppAssembly.GetTypes().FirstOrDefault(x => typeof(Activity).IsAssignableFrom(x) && (x.Name == name || x.FullName == name))
                ?? throw new InvalidOperationException("the app has no activity " + name);
            var intent = new Intent(Device.App, type);
            foreach (var extra in extras)
            {
                int eq = extra.IndexOf('=');
                intent.PutExtra(extra.Substring(0, eq), extra.Substring(eq + 1));
            }
            Device.Invoke(() => Device.Launch(Device.App, intent, -1));
        }

        static void Menu(string item)
        {
            if (!new[] { Device.Focused?.Menu, Device.Top?.Menu }.Where(m => m != null).Distinct().Any(m => m.Click(item)))
                Device.Print("(the screen's menu has no item " + item + ")");
        }

        /// <summary>
        /// Back goes first to an open camera scan, then to the last dialog, then to the focused
        /// activity. The activity is sent only a key-down event, with no key-up, while Android's
        /// Activity handles back on the key-up.
        /// </summary>
        static void Back()
        {
            if (ZXing.Mobile.MobileBarcodeScanner.Pending != null)
            {
                var scan = ZXing.Mobile.MobileBarcodeScanner.Pending;
                ZXing.Mobile.MobileBarcodeScanner.Pending = null;
                Device.Print("camera: cancelled");
                scan.SetResult(null);
            }
            else if (Device.Dialogs.Count > 0)
            {
                if (Device.Dialogs.Last().Cancelable)
                    Device.Dialogs.Last().Dismiss();
            }
            else
                Device.Focused?.OnKeyDown(Keycode.Back, new KeyEvent(KeyEventActions.Down, Keycode.Back));
        }

        /// <summary>The screen's width and height swap; the GL view on it gets the new size, unless its activity
        /// is fixed to one orientation.</summary>
        static void Turn()
        {
            (Device.ScreenWidth, Device.ScreenHeight) = (Device.ScreenHeight, Device.ScreenWidth);
            Device.Print("screen " + Device.ScreenWidth + "x" + Device.ScreenHeight);
            var top = Device.Focused;
            // A quarter turn here only resizes the GL view, and the activity stays alive. By
            // default Android destroys and recreates the activity on a rotation, unless it
            // declares that it handles orientation changes itself.
            if (top?.GetType().GetCustomAttribute<ActivityAttribute>()?.ScreenOrientation == ScreenOrientation.Unspecified)
                (top.ContentView as AndroidGameView)?.Resize();
        }

        // ---- touches on the GL view ----

        static View TouchTarget() =>
            Device.Focused?.ContentView as AndroidGameView ?? throw new InvalidOperationException("the screen has no GL view to touch");

        static void Send(View view, MotionEventActions action, params float[] xy)
        {
            Device.Invoke(() => view.OnTouchEvent(new MotionEvent(action,
                xy.Where((v, i) => i % 2 == 0).ToArray(), xy.Where((v, i) => i % 2 == 1).ToArray())));
            Thread.Sleep(16);
        }

        static void Touch(float x1, float y1, float x2, float y2, int moves)
        {
            var view = TouchTarget();
            Send(view, MotionEventActions.Down, x1, y1);
            for (int i = 1; i <= moves; i++)
                Send(view, MotionEventActions.Move, x1 + (x2 - x1) * i / moves, y1 + (y2 - y1) * i / moves);
            Send(view, MotionEventActions.Up, x2, y2);
        }

        // Two fingers on a circle around (x, y): the radius goes from r1 to r2 and the angle from a1 to a2 degrees.
        static void TwoFingers(float x, float y, float r1, float r2, float a1, float a2)
        {
            var view = TouchTarget();
            float[] At(float r, float deg)
            {
                double rad = deg * Math.PI / 180;
                float dx = (float)(r * Math.Cos(rad)), dy = (float)(r * Math.Sin(rad));
                return new[] { x - dx, y - dy, x + dx, y + dy };
            }
            var start = At(r1, a1);
            Send(view, MotionEventActions.Down, start[0], start[1]);
            Send(view, MotionEventActions.Pointer2Down, start);
            const int moves = 10;
            for (int i = 1; i <= moves; i++)
                Send(view, MotionEventActions.Move, At(r1 + (r2 - r1) * i / moves, a1 + (a2 - a1) * i / moves));
            var end = At(r2, a2);
            Send(view, MotionEventActions.Pointer2Up, end);
            Send(view, MotionEventActions.Up, end[0], end[1]);
        }

        // ---- the page's JS bridge ----

        static void Js(string method, List<string> args)
        {
            string bridge = null;
            if (method.Contains('.'))
            {
                bridge = method.Substring(0, method.IndexOf('.'));
                method = method.Substring(bridge.Length + 1);
            }
            List<WebView> views;
            lock (WebView.All)
                views = WebView.All.Where(v => v.Bridges.Count > 0).ToList();
            var view = views.LastOrDefault(v => v.Context == Device.Focused) ?? views.LastOrDefault(v => v.Context == Device.Top)
                ?? throw new InvalidOperationException("the screen has no page with a JS bridge");
            var target = view.Bridges.Where(b => bridge == null || b.Key == bridge).Select(b => b.Value)
                .SelectMany(o => o.GetType().GetMethods().Where(m => m.Name == method && m.GetParameters().Length == args.Count
                    && m.IsDefined(typeof(JavascriptInterfaceAttribute)) && m.IsDefined(typeof(Java.Interop.ExportAttribute))).Select(m => new { o, m }))
                .FirstOrDefault() ?? throw new InvalidOperationException("the page's bridge has no method " + method + " taking " + args.Count + " arguments");
            var values = target.m.GetParameters().Select((p, i) => p.ParameterType == typeof(string) ? args[i] : Convert.ChangeType(args[i], p.ParameterType, Inv)).ToArray();
            Device.Print("js: " + method + "(" + string.Join(", ", args) + ")");
            // Android calls bridge methods on its own thread, not the main one.
            var thread = new Thread(() =>
            {
                try { target.m.Invoke(target.o, values); }
                catch (TargetInvocationException e) { Device.Fatal(e.InnerException); }
            }) { Name = "JavaBridge" };
            thread.Start();
            thread.Join();
        }

        static void Submit(List<string> fields)
        {
            List<WebView> views;
            lock (WebView.All)
                views = WebView.All.ToList();
            var view = views.LastOrDefault(v => v.Context == Device.Focused) ?? throw new InvalidOperationException("the screen has no page");
            Device.Invoke(() => view.Submit(fields.Select(f => f.Split(new[] { '=' }, 2)).Select(f => new KeyValuePair<string, string>(f[0], f[1]))));
        }

        // ---- sensors, camera, screen ----

        static void Gps(List<string> a)
        {
            var fix = new Location(LocationManager.GpsProvider)
            {
                Latitude = double.Parse(a[0], Inv),
                Longitude = double.Parse(a[1], Inv),
                Speed = a.Count > 2 ? F(a[2]) : 0,
                Accuracy = 5
            };
            Device.Print("gps: " + fix.Latitude.ToString(Inv) + " " + fix.Longitude.ToString(Inv) + " " + fix.Speed.ToString(Inv) + " m/s");
            ((LocationManager)Device.GetSystemService(Context.LocationService)).Fix(fix);
        }

        static void Sensor(List<string> a)
        {
            var sensors = (SensorManager)Device.GetSystemService(Context.SensorService);
            if (a[0] == "heading")
            {
                // A phone lying flat whose top points DEGREES east of magnetic north.
                double rad = F(a[1]) * Math.PI / 180;
                sensors.Feed(SensorType.Accelerometer, new[] { 0f, 0f, 9.81f });
                sensors.Feed(SensorType.MagneticField, new[] { (float)(-30 * Math.Sin(rad)), (float)(30 * Math.Cos(rad)), -40f });
            }
            else
                sensors.Feed(a[0] == "accel" ? SensorType.Accelerometer : SensorType.MagneticField, a.Skip(1).Take(3).Select(F).ToArray());
        }

        static void Scan(string file)
        {
            if (ZXing.Mobile.MobileBarcodeScanner.Pending == null)
                Device.Print("(the camera is not open)");
            else if (!ZXing.Mobile.MobileBarcodeScanner.Decode(file))
                Device.Print("camera: no barcode in " + file + ", still scanning");
        }

        static void Shot(string file)
        {
            var view = Device.Stack.AsEnumerable().Reverse().Select(x => x.ContentView).OfType<AndroidGameView>().FirstOrDefault();
            Device.Print(view != null && view.Shot(Path.GetFullPath(file)) ? "shot: " + file : "(no GL frame to save)");
        }
    }
}
