using System;
using System.Collections.Generic;
using System.Linq;
using App3;
using App3.Domain;
using App3.Domain.Intefaces;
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
            for (int i = 0; i < LiftThenRun.Count; i++)
                gps.OnLocationChanged(new Android.Locations.Location("gps") { Longitude = LiftThenRun[i].Longitude, Latitude = LiftThenRun[i].Latitude, Speed = i < 13 ? 5 : 10 + i * 0.25f });
            monitoring.Stop();

            var run = new RecordedPathList(Map.ActualMap, monitoring.LastrecID.Value);
            run.LoadFromFile(monitoring.FilePath);
            Assert.Equal(new[] { Percorso.FUNIVIA, Percorso.PISTANERA }, run.ListPaths.Select(p => p.getTipoPercorso()).ToArray());
            Assert.Equal(new int?[] { 1, 2 }, run.ListPaths.Select(p => p.IDPathAssociated).ToArray());
            Assert.Equal(1, run.GetNPaths());
            Assert.Equal((10 + 26 * 0.25f) * 3.6f, run.GetTotalMaxSpeed(), 3);
            var down = run.ListPaths[1];
            Assert.Equal(down.GetFirstPosition().altitude - down.GetLastPosition().altitude, run.GetDislevelTraveled(), 3);
            // Each part sums its own steps, none between the two.
            Assert.InRange(run.GetDistanceTraveled() - ProjectUtility.getDistanzaPercorsaFromCoordinate(LiftThenRun.Take(18).ToArray())
                - ProjectUtility.getDistanzaPercorsaFromCoordinate(LiftThenRun.Skip(18).ToArray()), -1, 1);
        }

        [Fact]
        public void RunningTimeStartsAtTheFirstSampleFasterThan5KmH()
        {
            var detector = new TimeWorkingDetector(DateTime.Now.AddMinutes(-10));
            detector.AddSample(5);
            Assert.Equal(TimeSpan.Zero, detector.sleepingTime);
            detector.AddSample(5.5f);
            Assert.InRange(detector.sleepingTime.TotalMinutes, 9.99, 10.01);
            System.Threading.Thread.Sleep(200);
            detector.AddSample(0);
            Assert.InRange(detector.runningTime.TotalMilliseconds, 190, 1000);
        }

        static void SaveRun(DateTime start, out int id)
        {
            var part = new RecordedPath { StartTime = start };
            foreach (var p in LiftThenRun.Take(5))
                part.AddSpeedAndPos(new SpeedAndPosition(p.Longitude, p.Latitude, 10, start, 2000));
            var run = new RecordedPathList(Map.ActualMap);
            run.AddRP(part);
            id = run.SaveOnFile(ProjectUtility.DeviceUtility.GetNewRecordPathFile());
        }

        static bool Kept(int run) => App3.sqlite.DBRecordedPathWrapper.Instance.GetSomeDataFromID(new[] { App3.sqlite.DBbaseHelper._ID }, run).Rows.Count == 1;

        [Fact]
        public void DeleteRemovesOnlyTheCheckedRunsAfterYes()
        {
            SaveRun(new DateTime(2001, 2, 3, 4, 5, 6), out int first);
            SaveRun(new DateTime(2001, 2, 3, 4, 5, 7), out int second);
            var rows = TheApp.Do("start SelectRecordedPathActivity");
            var row = rows.First(l => l.Contains("03/02/01 04:05:06"));
            TheApp.Do("menu qrcode");
            TheApp.Do("check " + row.Substring(row.IndexOf('[') + 1, row.IndexOf(']') - row.IndexOf('[') - 1));
            TheApp.Do("menu removepath");
            TheApp.Do("dialog 2");
            Assert.True(Kept(first));
            TheApp.Do("menu removepath");
            TheApp.Do("dialog 1");
            Assert.False(Kept(first));
            Assert.True(Kept(second));
            TheApp.Do("back");
            Assert.Equal("GLMainActivity", TheApp.Screen);
        }
    }
}
