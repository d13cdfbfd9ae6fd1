using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android;
using Stubs;
using System.Reflection;
using Xunit;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The app as a user has it: the server stand-in on a free port, the device stand-in started
    /// with the app's assembly (its Application class registers the services, then the launcher
    /// screen opens). One device per test run.
    /// </summary>
    public static class TheApp
    {
        static readonly object padlock = new object();
        static MapServer server;

        public static MapServer Server
        {
            get
            {
                Start();
                return server;
            }
        }

        public static void Start()
        {
            lock (padlock)
            {
                if (server != null)
                    return;
                // The app's own files (Personal: HOME under Mono, set by tests.runsettings), emptied: a new phone.
                var home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                if (Path.GetFileName(home) == "app3-tests-home" && Directory.Exists(home))
                    Directory.Delete(home, true);
                Directory.CreateDirectory(home);
                // Each animation runs its own sleeping loop on the thread pool, as on the phone; the pool
                // of the test host starts small, and a starved one holds back the app's animations and replies.
                System.Threading.ThreadPool.SetMinThreads(64, 64);
                server = MapServer.Start(0);
                Environment.SetEnvironmentVariable("APP3_SERVER", server.Url);
                Device.AppDir = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(TheApp).Assembly.Location), "../../../../001_App3"));
                Device.DataDir = Path.Combine(Path.GetTempPath(), "app3-tests-" + Guid.NewGuid().ToString("N"));
                DeviceConsole.Start(typeof(App3.Droid.MainApplication).Assembly);
                DeviceConsole.Execute("wait 3000");
            }
        }

        /// <summary>
        /// Runs a console command and gives back what the device printed for it.
        /// </summary>
        public static IReadOnlyList<string> Do(string command)
        {
            Start();
            return DeviceConsole.Execute(command);
        }

        public static string Screen => DeviceConsole.CurrentActivity?.GetType().Name;

        public static object Field(object o, string name)
        {
            for (var t = o.GetType(); ; t = t.BaseType)
                if (t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance) is FieldInfo f)
                    return f.GetValue(o);
        }

        /// <summary>"To the map" on the actual map, neither bought nor the location granted whatever earlier tests did:
        /// the warning, the location asked, then the demo version told, each waited for; what the answer made the device
        /// print. The map's screen then shows frames, its camera at rest.</summary>
        public static IReadOnlyList<string> OpenMap(bool grant = false, int runsWithHelp = 0)
        {
            Start();
            App3.Domain.ProjectUtility.SetConfigInt("NRun", runsWithHelp);     // the gesture help over the screen takes the taps
            Device.Granted.Remove("android.permission.ACCESS_FINE_LOCATION");
            App3.sqlite.DBMapWrapper.Instance.UpdateWhereID(App3.Map.ActualMap.IdMap, new[] { App3.sqlite.DbMapHelper.COLUMN_NAME_COMPRVERIFICA }, new object[] { "" });
            int from = DeviceConsole.Lines.Count;
            bool Said(string text) => Until(() => DeviceConsole.Lines.Skip(from).Any(l => l.Contains(text)));
            Do("tap 150 265");
            Assert.True(Until(() => Screen == "GLMapActivity" && ((App3.Domain.Views.GLMapController)Field(DeviceConsole.CurrentActivity, "mapController")).Loaded));
            var view = (App3.Droid.GLViews.MapMultirenderSurfaceView)Field(DeviceConsole.CurrentActivity, "mGLView");
            var gls = (GLRendering.GLComponents.GLBase)Field(Field(DeviceConsole.CurrentActivity, "mapController"), "gls");
            // Positions on the screen come from the matrices of the frames drawn: the map's middle at one pixel.
            var last = System.Drawing.PointF.Empty;
            Assert.True(Until(() => last == (last = view.GetScreenCoordinatesFrom3DPosition(App3.Domain.ProjectUtility.OTK.CreateVector4(0, 0, 0, 1), gls))
                && DeviceConsole.Lines.Skip(from).Any(l => l.Contains(", rendering]"))));
            Assert.True(Said("dialog: Warning"));
            Do("dialog 1");
            Assert.True(Said("permission asked: android.permission.ACCESS_FINE_LOCATION"));
            from = DeviceConsole.Lines.Count;
            Do(grant ? "permission grant" : "permission deny");
            Assert.True(Said("dialog: Info - This Map is a demo version"));
            var said = DeviceConsole.Lines.Skip(from).ToList();
            Do("dialog 1");
            return said;
        }

        /// <summary>A tap in the middle of the GL button once it is shown and at rest (the same place 0.1 s apart).</summary>
        public static void Tap(GLRendering.GLComponents.GLBase button)
        {
            object last = null;
            Assert.True(Until(() => { System.Threading.Thread.Sleep(100); return Equals(last, last = button.Visible ? (object)button.Outsidedestination : null) && button.Visible; }));
            var r = button.Outsidedestination;
            Do(FormattableString.Invariant($"tap {(r.X + r.Width / 2 + 1) / 2 * Device.ScreenWidth} {(1 - r.Y - r.Height / 2) / 2 * Device.ScreenHeight}"));
        }

        /// <summary>Polls until the state is reached, false after the time.</summary>
        public static bool Until(Func<bool> done, int ms = 15000)
        {
            for (var end = DateTime.Now.AddMilliseconds(ms); !done(); System.Threading.Thread.Sleep(50))
                if (DateTime.Now > end)
                    return false;
            return true;
        }
    }

    /// <summary>
    /// Before each test, the user goes back to the main menu from wherever an earlier test left the app.
    /// </summary>
    public class AtTheMenuAttribute : BeforeAfterTestAttribute
    {
        public override void Before(MethodInfo methodUnderTest)
        {
            TheApp.Start();
            for (int i = 0; i < 8 && TheApp.Screen != "GLMainActivity"; i++)
                if (TheApp.Do("back").Any(l => l.StartsWith("dialog:")))
                    TheApp.Do("dialog 1");
            // The menu shown last, its map loaded (the spinner hidden).
            TheApp.Until(() =>
            {
                var lines = DeviceConsole.Lines;
                return lines.Last(l => l.StartsWith("== ")).EndsWith("(GLMainActivity) ==") && (lines.LastOrDefault(l => l.StartsWith("spinner:")) ?? "spinner: hidden") == "spinner: hidden";
            });
        }
    }
}
