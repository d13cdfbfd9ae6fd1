using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android;
using Stubs;
using Xunit;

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
    }
}
