/*
 * Tests recording and reviewing ski runs: positions fed to route monitoring and the run it saves,
 * the record button on the map, the running-time detector, and the completed-routes screens for
 * review, replay on the map, rotation, sharing, team page and deletion. Most tests build a run
 * with SaveRun, which writes a file and a database record. OpenReview or ChooseRun then finds that
 * run on the list by its start time and opens its review through the map menu. Controller and
 * panel fields are read by name through TheApp.Field. Console output is searched from a remembered
 * line count onward, so earlier lines are not matched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App3;
using App3.Domain;
using App3.Domain.Intefaces;
using App3.Domain.Views;
using GLRendering.GLComponents;
using App3.Droid.Background;
using App3.Serializable;
using MvvmCross;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Issue 9: recording a run, the completed runs, their performance pages, and the team.
    /// </summary>
    [AtTheMenu]
    public class RunsAndTeamTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the app is started before every test.
        /// </summary>
        public RunsAndTeamTests() { TheApp.Start(); }

        // A point of the bundled map 59 (Arabba), as a fraction of it: x to the east, y to the south.
        static LngLat At(double x, double y) => new LngLat(11.84 + x * 0.07, 46.52 - y * 0.05);

        // Up the cable car from Arabba to Porta Vescovo, then down the black Fodom.
        static readonly List<LngLat> LiftThenRun = Enumerable.Range(0, 13).Select(i => At(0.5, 0.52 + i * 0.025))
            .Concat(Enumerable.Range(0, 14).Select(i => At(0.42 + i * 0.04 / 13, 0.72 - i * 0.12 / 13))).ToList();

        [Fact]
        public void RouteMonitoringTellsTheLiftFromTheRunDownAndSavesTheirFigures()
        {
            var monitoring = RouteMonitoring.Instance;
            var gps = (DroidLocationManager)Mvx.IoCProvider.Resolve<ILocationManager>();
            monitoring.Start();
            // 27 positions are fed: the first 13 at speed 5, the rest at 10 + i * 0.25 with i from
            // 13 to 26. The last is 10 + 26 * 0.25 = 16.5 m/s, which times 3.6 gives the 59.4 km/h
            // expected as the maximum speed.
            for (int i = 0; i < LiftThenRun.Count; i++)
                gps.OnLocationChanged(new Android.Locations.Location("gps") { Longitude = LiftThenRun[i].Longitude, Latitude = LiftThenRun[i].Latitude, Speed = i < 13 ? 5 : 10 + i * 0.25f });
            monitoring.Stop();

            // Reads the recording back from its file under the id the monitoring kept, as the
            // review would.
            var run = new RecordedPathList(Map.ActualMap, monitoring.LastrecID.Value);
            run.LoadFromFile(monitoring.FilePath);
            Assert.Equal(new[] { Percorso.FUNIVIA, Percorso.PISTANERA }, run.ListPaths.Select(p => p.getTipoPercorso()).ToArray());
            Assert.Equal(new int?[] { 1, 2 }, run.ListPaths.Select(p => p.IDPathAssociated).ToArray());
            Assert.Equal(1, run.GetNPaths());
            Assert.Equal((10 + 26 * 0.25f) * 3.6f, run.GetTotalMaxSpeed(), 3);
            var down = run.ListPaths[1];
            // The height lost over the run down alone, from its first position to its last.
            Assert.Equal(down.GetFirstPosition().altitude - down.GetLastPosition().altitude, run.GetDislevelTraveled(), 3);
            // Each part sums its own steps, none between the two.
            Assert.InRange(run.GetDistanceTraveled() - ProjectUtility.getDistanzaPercorsaFromCoordinate(LiftThenRun.Take(18).ToArray())
                - ProjectUtility.getDistanzaPercorsaFromCoordinate(LiftThenRun.Skip(18).ToArray()), -1, 1);
        }

        /// <summary>
        /// Read again on each use, because each opening of the map comes with a new current
        /// activity.
        /// </summary>
        static GLMapController Map3D => (GLMapController)TheApp.Field(Stubs.DeviceConsole.CurrentActivity, "mapController");

        static string State => TheApp.Field(Map3D, "actualgraphicState").ToString();

        static void Tap(GLBase button) => TheApp.Tap(button);

        /// <summary>The index N a list row "  [N] ..." is chosen by.</summary>
        static string Index(string row) => row.Substring(row.IndexOf('[') + 1, row.IndexOf(']') - row.IndexOf('[') - 1);

        static string Text(object o, string name) => ((GLText2D)TheApp.Field(o, name)).Text;

        [Fact]
        public void TheRecordButtonRecordsTheDemoPositionsAndStopSavesTheRunAndShowsItsReview()
        {
            TheApp.OpenMap(grant: true);
            var info = TheApp.Field(Map3D, "GLSelectedPathInfo");
            // StartRecordButton is a property rather than a field, so it is read with GetProperty
            // instead of TheApp.Field.
            var record = (GLBase)info.GetType().GetProperty("StartRecordButton").GetValue(info);
            var panel = TheApp.Field(Map3D, "GLRecordingInfo");
            // The button takes no tap within two seconds of the last one, or of the panel's making.
            void TapRecord()
            {
                // 2.1 s leaves a margin over the two-second guard before each tap.
                Assert.True(TheApp.Until(() => (DateTime.Now - (DateTime)TheApp.Field(panel, "lastTouch")).TotalSeconds > 2.1));
                Tap(record);
            }
            TapRecord();
            Assert.True(TheApp.Until(() => Text(panel, "iconAndInfo")?.StartsWith("Actual Path: ") == true));
            // The timer shows zero hours and minutes right after the first tap, with any seconds.
            Assert.Matches("^Monitoring - 00:00:[0-9]{2} $", Text(panel, "iconAndTime"));
            int from = Stubs.DeviceConsole.Lines.Count;
            // The second tap stops the recording, which is then analysed and opened in its review.
            TapRecord();
            Assert.True(TheApp.Until(() => Stubs.DeviceConsole.Lines.Skip(from).Contains("spinner:  Analyzing the performance")));
            Assert.True(TheApp.Until(() => State == "REVIEW_MAIN"));

            var monitoring = Mvx.IoCProvider.Resolve<IRouteMonitoring>();
            Assert.True(System.IO.File.Exists(monitoring.FilePath));
            Assert.True(Kept(monitoring.LastrecID.Value));
            var review = TheApp.Field(Map3D, "glreviewText");
            var run = new RecordedPathList(Map.ActualMap, monitoring.LastrecID.Value);
            run.LoadFromFile(monitoring.FilePath);
            // Distances are compared so the review is known to hold the run just saved.
            Assert.Equal(run.GetDistanceTraveled(), ((RecordedPathList)TheApp.Field(review, "recordedPath")).GetDistanceTraveled());
            var figures = (System.Collections.IList)TheApp.Field(review, "gltexts");
            // The fifth text of the review is the maximum speed, rounded to whole km/h.
            Assert.Equal("Max Speed: " + Math.Round(run.GetTotalMaxSpeed()) + " km/h", ((GLText2D)figures[4]).Text);
            Assert.Equal(3, ((System.Collections.IList)TheApp.Field(TheApp.Field(Map3D, "glgraph"), "Graphs")).Count);
            // Back, then answering the exit prompt, returns to the main screen for the next test.
            TheApp.Do("back");
            TheApp.Do("dialog 1");
        }

        [Fact]
        public void RecordWithTheLocationRefusedNeitherRecordsNorBlinks()
        {
            TheApp.OpenMap();
            var info = TheApp.Field(Map3D, "GLSelectedPathInfo");
            var record = (GLBase)info.GetType().GetProperty("StartRecordButton").GetValue(info);
            var panel = TheApp.Field(Map3D, "GLRecordingInfo");
            // Waits past the button's two-second guard, so the tap below is not ignored.
            Assert.True(TheApp.Until(() => (DateTime.Now - (DateTime)TheApp.Field(panel, "lastTouch")).TotalSeconds > 2.1));
            int from = Stubs.DeviceConsole.Lines.Count;
            Tap(record);
            Assert.True(TheApp.Until(() => Stubs.DeviceConsole.Lines.Skip(from).Any(l => l.StartsWith("permission asked: android.permission.ACCESS_FINE_LOCATION"))));
            TheApp.Do("permission deny");
            // Until must fail for the whole 2000 ms: the button's alpha stays at 1, so the button
            // never blinks.
            Assert.False(TheApp.Until(() => record.Alpha < 1, 2000));
            Assert.Equal(MonitoringState.STANDBY, Mvx.IoCProvider.Resolve<IRouteMonitoring>().MonitoringStatus);
            TheApp.Do("back");
            TheApp.Do("dialog 1");
        }

        [Fact]
        public void RunningTimeStartsAtTheFirstSampleFasterThan5KmH()
        {
            // The detector's start is set 10 minutes in the past.
            var detector = new TimeWorkingDetector(DateTime.Now.AddMinutes(-10));
            // 5 is not faster than 5 km/h, so no sleeping time is counted yet.
            detector.AddSample(5);
            Assert.Equal(TimeSpan.Zero, detector.sleepingTime);
            // 5.5 is the first sample above 5, so the ten minutes since the start become sleeping
            // time.
            detector.AddSample(5.5f);
            Assert.InRange(detector.sleepingTime.TotalMinutes, 9.99, 10.01);
            System.Threading.Thread.Sleep(200);
            detector.AddSample(0);
            // About 200 ms of running time lies between the fast sample and the stop at 0. The
            // upper bound leaves room for a slow device.
            Assert.InRange(detector.runningTime.TotalMilliseconds, 190, 1000);
        }

        /// <summary>A run of this map saved as the app saves one: up the lift, then down the piste.</summary>
        static string SaveRun(DateTime start, out int id)
        {
            var run = new RecordedPathList(Map.ActualMap);
            // The first 13 positions make the lift part and the remaining 14 make the run down.
            foreach (var part in new[] { LiftThenRun.Take(13), LiftThenRun.Skip(13) })
            {
                // size() + 1 numbers the parts 1 and 2, matching the associated ids that
                // monitoring gives.
                var path = new RecordedPath { StartTime = start, IDPathAssociated = run.size() + 1 };
                foreach (var p in part)
                    path.AddSpeedAndPos(new SpeedAndPosition(p.Longitude, p.Latitude, 10, start = start.AddSeconds(10), Map.ActualMap.GetElevationFromLngLat(p)));
                // start has moved on 10 s per position, so each part ends at its last sample and
                // the next part starts there. For example, the lift's 13 positions last 130 s.
                path.FinalTime = start;
                run.AddRP(path);
            }
            var file = ProjectUtility.DeviceUtility.GetNewRecordPathFile();
            // SaveOnFile writes the run and returns its id, which Kept later looks up.
            id = run.SaveOnFile(file);
            return file;
        }

        /// <summary>
        /// True only when exactly one database row has that id.
        /// </summary>
        static bool Kept(int run) => App3.sqlite.DBRecordedPathWrapper.Instance.GetSomeDataFromID(new[] { App3.sqlite.DBbaseHelper._ID }, run).Rows.Count == 1;

        /// <summary>The map opened, "Completed Routes" on its menu, then the run that started then: its review.</summary>
        static object OpenReview(string started)
        {
            ProjectUtility.SetConfigInt("NGraph", 0);   // no hint over the review's graph
            TheApp.OpenMap();
            return ChooseRun(started);
        }

        static object ChooseRun(string started)
        {
            var menu = (GLMenu)TheApp.Field(Map3D, "glMenu");
            MapScreenTests.OpenMenu(menu);
            int from = Stubs.DeviceConsole.Lines.Count;
            Tap(((GLMenuItem[])TheApp.Field(menu, "listMenu")).Single(m => m.text == "Completed Routes").GlBackground);
            Assert.True(TheApp.Until(() => TheApp.Screen == "SelectRecordedPathActivity"));
            // The first new list line that contains the start time as the list prints it. Its
            // bracketed index selects the row.
            var row = Stubs.DeviceConsole.Lines.Skip(from).First(l => l.Contains(started));
            TheApp.Do("item " + Index(row));
            Assert.True(TheApp.Until(() => State == "REVIEW_MAIN"));
            return TheApp.Field(Map3D, "glreviewText");
        }

        [Fact]
        public void CompletedRoutesOpensTheChosenRunsReviewAndShowOnMapReplaysItWithItsFlagsAndSpeeds()
        {
            var file = SaveRun(new DateTime(2001, 3, 4, 5, 6, 7), out int id);
            var run = new RecordedPathList(Map.ActualMap, id);
            run.LoadFromFile(file);
            var review = OpenReview("04/03/01 05:06:07");
            Assert.Equal(run.GetDistanceTraveled(), ((RecordedPathList)TheApp.Field(review, "recordedPath")).GetDistanceTraveled());

            Tap((GLBase)TheApp.Field(review, "PathOnMapButton"));
            Assert.True(TheApp.Until(() => State == "USERPATH"));
            // Showing the run on the map sets its flags and its speeds from the recorded run.
            Assert.Equal(2, ((System.Collections.IList)TheApp.Field(Map3D, "itineraryflags")).Count);
            Assert.Equal(run.GetTotalSpeeds(), (List<double>)TheApp.Field(Map3D, "speedsSelectedFlypoints"));
            var view = (App3.Droid.GLViews.MapMultirenderSurfaceView)TheApp.Field(Stubs.DeviceConsole.CurrentActivity, "mGLView");
            // The slider player is added to the GL view's list once the replay is shown.
            Assert.True(TheApp.Until(() => view.ListGLBases.Contains((GLBase)TheApp.Field(Map3D, "glsliderplayer"))));
            Tap((GLBase)TheApp.Field(Map3D, "glbuttonexituserPath"));
            Assert.True(TheApp.Until(() => State == "REVIEW_MAIN"));
            TheApp.Do("back");
            TheApp.Do("dialog 1");
        }

        [Fact]
        public void TurningThePhoneWhileARunIsShownOnTheMapKeepsItsFlags()
        {
            SaveRun(new DateTime(2001, 8, 9, 10, 11, 12), out _);
            Tap((GLBase)TheApp.Field(OpenReview("09/08/01 10:11:12"), "PathOnMapButton"));
            Assert.True(TheApp.Until(() => State == "USERPATH"));
            // The finally block turns the phone back even when an assertion fails, so later tests
            // start in the usual orientation.
            TheApp.Do("turn");
            try
            {
                Assert.True(TheApp.Until(() => State == "USERPATH"));
                Assert.Equal(2, ((System.Collections.IList)TheApp.Field(Map3D, "itineraryflags")).Count);
            }
            finally
            {
                TheApp.Do("turn");
            }
            Tap((GLBase)TheApp.Field(Map3D, "glbuttonexituserPath"));
            Assert.True(TheApp.Until(() => State == "REVIEW_MAIN"));
            TheApp.Do("back");
            TheApp.Do("dialog 1");
        }

        [Fact]
        public void ARunReviewedAgainShowsTheSameSlopes()
        {
            SaveRun(new DateTime(2001, 7, 8, 9, 10, 11), out _);
            var review = OpenReview("08/07/01 09:10:11");
            string Slopes() => string.Join(", ", ((System.Collections.IList)TheApp.Field(review, "gltexts")).Cast<GLText2D>().Skip(6).Take(2).Select(t => t.Text));
            var first = Slopes();
            Tap((GLBase)TheApp.Field(review, "CloseButton"));
            Assert.True(TheApp.Until(() => State == "NONE"));
            // Reopening the same run gives back the very same review object, and its slope texts
            // must not change.
            Assert.Same(review, ChooseRun("08/07/01 09:10:11"));
            Assert.Equal(first, Slopes());
            TheApp.Do("back");
            TheApp.Do("dialog 1");
        }

        [Fact]
        public void ShareSaysToLogInFirstThenPublishesTheRunOpensItsPageAndHandsItsLinkToTheShareSheet()
        {
            SaveRun(new DateTime(2001, 5, 6, 7, 8, 9), out int id);
            // An empty cookie container leaves no login, so the chart button first reports an
            // error.
            App3.JsonCommunication.JSAuthenticator.CookiesContainer = new System.Net.CookieContainer();
            int from = Stubs.DeviceConsole.Lines.Count;
            Tap((GLBase)TheApp.Field(OpenReview("06/05/01 07:08:09"), "ChartButton"));
            Assert.True(TheApp.Until(() => Stubs.DeviceConsole.Lines.Skip(from).Any(l => l.StartsWith("dialog: Error - You need Login"))));
            TheApp.Do("dialog 1");
            // Runs the class attribute's Before step again, so the next steps start from where
            // each test starts.
            new AtTheMenuAttribute().Before(null);

            TheApp.Do("tap 120 385");
            // Submits the login form opened by the tap above.
            TheApp.Do("submit UserName=anna Password=powder7");
            new AtTheMenuAttribute().Before(null);
            from = Stubs.DeviceConsole.Lines.Count;
            Tap((GLBase)TheApp.Field(OpenReview("06/05/01 07:08:09"), "ChartButton"));
            Assert.True(TheApp.Until(() => TheApp.Screen == "PerformanceActivity"));
            // The page address is built from the web id that the published run now has.
            var page = string.Format(ProjectUtility.PerformanceURL, new RecordedPathList(Map.ActualMap, id).PerformanceWebID);
            Assert.True(TheApp.Until(() => Stubs.DeviceConsole.Lines.Skip(from).Any(l => l.StartsWith("page: " + page + " (200)"))));
            // The share text ends with the page address twice.
            Assert.Contains("share: Hi, that's my ski performace info in Arabba - " + page + " " + page, TheApp.Do("js ShareURL " + page));

            // The review's team button: the room's page, with this run among its members' latest.
            TheApp.Do("back");
            Assert.True(TheApp.Until(() => TheApp.Screen == "GLMapActivity"));
            // Room 1 is selected, matching the id used in the team page address below.
            ProjectUtility.SetConfigString(ConfigurationHelper.SELECTEDROOMID, "1");
            from = Stubs.DeviceConsole.Lines.Count;
            Tap((GLBase)TheApp.Field(TheApp.Field(Map3D, "glreviewText"), "TeamPerformanceButton"));
            Assert.True(TheApp.Until(() => TheApp.Screen == "TeamPerformanceActivity"));
            Assert.True(TheApp.Until(() => Stubs.DeviceConsole.Lines.Skip(from).Any(l => l.StartsWith("page: " + string.Format(ProjectUtility.PerformanceTeamURL, 1) + " (200)"))));
            Assert.Contains("text: Team Ski-club Anna, Arabba", string.Join("\n", Stubs.DeviceConsole.Lines.Skip(from)));
        }

        [Fact]
        public void DeleteRemovesOnlyTheCheckedRunsAfterYes()
        {
            SaveRun(new DateTime(2001, 2, 3, 4, 5, 6), out int first);
            SaveRun(new DateTime(2001, 2, 3, 4, 5, 7), out int second);
            var rows = TheApp.Do("start SelectRecordedPathActivity");
            var row = rows.First(l => l.Contains("03/02/01 04:05:06"));
            TheApp.Do("menu qrcode");
            TheApp.Do("check " + Index(row));
            TheApp.Do("menu removepath");
            // Answering the prompt with the second choice leaves the checked run in the database.
            TheApp.Do("dialog 2");
            Assert.True(Kept(first));
            TheApp.Do("menu removepath");
            // The first choice deletes only the checked run, and the unchecked run is kept.
            TheApp.Do("dialog 1");
            Assert.False(Kept(first));
            Assert.True(Kept(second));
            TheApp.Do("back");
            Assert.Equal("GLMainActivity", TheApp.Screen);
        }
    }
}
