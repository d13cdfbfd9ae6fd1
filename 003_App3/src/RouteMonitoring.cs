/*
 * Records a ski session from location updates and reports live statistics. Start resets the
 * recording state, creates the descent, path and working-time detectors and subscribes to the
 * location manager. Each update then feeds those detectors, attaches the samples to the recorded
 * path matching the nearest map path, and raises NewSpeedAndPosition. Stop unsubscribes, saves the
 * recordings to a new file and sends the track. The class is a lazily created singleton, so all
 * callers share one session.
 */
using System;
using System.Runtime.CompilerServices;
using MvvmCross;
using Xamarin.Essentials;
using Location = Xamarin.Essentials.Location;
using App3.Domain.Models;
using App3.Serializable;
using App3.Domain;
using System.IO;
using App3.Domain.Intefaces;
using Point = System.Drawing.Point;
using static App3.Domain.ProjectUtility;

namespace App3
{
    public class RouteMonitoring : IRouteMonitoring
    {

        #region Event
        public delegate void NewSpeedAndPositionEventHandler(object sender, NewSpeedAndPositionEventArgs te);
        public event NewSpeedAndPositionEventHandler NewSpeedAndPosition;

        #endregion

        #region Singleton

        private static RouteMonitoring instance = null;
        private static readonly object padlock = new object();

        private RouteMonitoring()
        {

        }

        public static RouteMonitoring Instance
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new RouteMonitoring();
                    }
                    return instance;
                }
            }
        }

        #endregion

        #region INTERFACE
        public MonitoringState MonitoringStatus { get { return monitoringState; } }

        /// <summary>
        /// Must run before Stop or PhotoCaptured, since it creates the recording objects they use;
        /// calling it again replaces the previous session's objects.
        /// </summary>
        public void Start()
        {
            LastrecID = null;
            FilePath = "";
            StartTime = DateTime.Now;
            descheck = new DescentChecker2();
            pathidChecker = new PathIDChecker();
            timeWorkingDetector = new TimeWorkingDetector(StartTime);

            ILocationManager LocManager = Mvx.IoCProvider.Resolve<ILocationManager>();
            LocManager.DesiredAccuracy = 1;
            recordingPathList = new RecordedPathList(Map.ActualMap);
            actualRecordedPath = new RecordedPath();

            monitoringState = MonitoringState.STARTED;

            // Subscribing last ensures that every detector and list exists before the first update
            // arrives.
            LocManager.LocationUpdated += LocManager_LocationUpdated;
            LocManager.ShowWarningMessage();
        }

        public TimeSpan GetTimeElapsed()
        {
            // Outside a running session the elapsed time is zero.
            if (monitoringState == MonitoringState.STARTED)
                return DateTime.Now - StartTime;
            return new TimeSpan(0);
        }

        public void PhotoCaptured(string filepath)
        {
            // Adds the photo to the recording that is currently being filled.
            lock (this)
            {
                actualRecordedPath.AddPhoto(filepath);
            }
        }

        public int? LastrecID { get; set; }
        public string FilePath { get; set; }
        /// <summary>
        /// When nothing is saved, LastrecID and FilePath keep the values set by Start.
        /// </summary>
        public void Stop()
        {
            ILocationManager LocManager = Mvx.IoCProvider.Resolve<ILocationManager>();
            LocManager.DesiredAccuracy = 5;
            LocManager.LocationUpdated -= LocManager_LocationUpdated;
            monitoringState = MonitoringState.STANDBY;

            // Recordings enter the list only once they are associated with a map path, so with no
            // association nothing is saved.
            if (recordingPathList.size() > 0)
            {
                // Scarichiamo le registrazioni che contengono meno di 5 posizioni
                if (recordingPathList.size() == 1)
                    if ((recordingPathList.GetAt(0)).size() < 5)
                        return;

                recordingPathList.TimeSleeping = timeWorkingDetector.sleepingTime;
                recordingPathList.TimeRunning = timeWorkingDetector.runningTime;

                FilePath = DeviceUtility.GetNewRecordPathFile();
       
                LastrecID = recordingPathList.SaveOnFile(FilePath, "");
                // Mocked locations are saved locally but not sent.
                if (!LocManager.IsMocking)
                    ProjectUtility.SendTrack(Map.ActualMap.IdMap, recordingPathList.GetTotalLngLats());
            }
        }




        #endregion



        #region Private

        /// <summary>
        /// Starts as STANDBY; only Start and Stop change it.
        /// </summary>
        private MonitoringState monitoringState = MonitoringState.STANDBY;
        private DateTime StartTime = DateTime.Now;

        private object lockingobj = new object();
        private RecordedPathList recordingPathList;
        private RecordedPath actualRecordedPath;
        /// <summary>
        /// Name of the last associated path, shown to subscribers; it is "-" until a path is found.
        /// </summary>
        private string actualpathname = "-";


        private DescentChecker2 descheck;
        private PathIDChecker pathidChecker;

        private TimeWorkingDetector timeWorkingDetector;



        private void LocManager_LocationUpdated(object sender, LocationUpdatedEventArgs e)
        {
           var Altitude = Map.ActualMap.GetElevationFromLngLat(new LngLat(e.Location.Longitude, e.Location.Latitude));
           // Speed is scaled by 3.6 before use, both in the sample and in the working-time
           // detector, which compares it with 5.
           var speedAndPos = new SpeedAndPosition(e.Location.Longitude, e.Location.Latitude, e.Speed * 3.6f, DateTime.Now, Altitude);
           timeWorkingDetector.AddSample(e.Speed * 3.6f);


            actualRecordedPath.AddSpeedAndPos(speedAndPos);
            actualRecordedPath.FinalTime = DateTime.Now;

            // The descent check runs on every sample, while the path ID check waits until a
            // direction is known, because the nearest-path lookup needs one.
            bool descresult = descheck.SetPosition(speedAndPos.GetPosition());
            bool pathResult = false;

            if (descheck.Value.HasValue)
                pathResult = pathidChecker.SetID(Map.ActualMap.GetNearestPath(descheck.Value.Value,speedAndPos.GetPosition()));

            // The non-short-circuit OR means both checks have already run. Either result implies
            // that descheck.Value is set: DescentChecker2 returns true only after assigning a
            // direction, and pathResult stays false while the direction is null.
            if (descresult | pathResult)
            {
                var id = Map.ActualMap.GetNearestPath(descheck.Value.Value, speedAndPos.GetPosition());
                Path actPath = Map.ActualMap.GetPathFromID(id);
                // The first association labels the current recording, with the samples gathered so
                // far, as this path.
                if (actualRecordedPath.IDPathAssociated == null)
                {
                    actualRecordedPath.IDPathAssociated = id;
                    actualpathname = actPath.GetNameComplete();
                    actualRecordedPath.SetPath(id, actualpathname);
                    actualRecordedPath.setTipoPercorso(actPath.GetTipoPercorso());
                }
                else if(actualRecordedPath.IDPathAssociated != id)
                {
                    // A different path starts a new recording; the sample from this update stays
                    // in the previous one.
                    actualRecordedPath = new RecordedPath();
                    actualRecordedPath.IDPathAssociated = id;
                    actualpathname = Map.ActualMap.GetPathFromID(id).GetNameComplete();
                    actualRecordedPath.SetPath(id, actualpathname);
                    actualRecordedPath.setTipoPercorso(actPath.GetTipoPercorso());
                }

                recordingPathList.AddRP(actualRecordedPath);
            }


            // Updates are reported only once at least one recording exists.
            if (recordingPathList.size() > 0)
                // raising the event
                NewSpeedAndPosition?.Invoke(this,new NewSpeedAndPositionEventArgs(
                    StartTime, speedAndPos.GetSpeed(), 
                    recordingPathList.GetTotalMaxSpeed(),
                    recordingPathList.GetDistanceTraveled(), 
                    Altitude,
                    recordingPathList.GetTotalMaxAltitude(),
                    actualpathname));
        }

        #endregion
    }

    /// <summary>
    /// Snapshot of the live figures passed to NewSpeedAndPosition subscribers.
    /// </summary>
    public class NewSpeedAndPositionEventArgs : EventArgs
    {
        public DateTime StartTime { get; set; }
        public float Speed { get; set; }
        public float MaxSpeed { get; set; }
        public float DistanceTraveled { get; set; }
        public float Altitude { get; set; }
        public string ActualPath { get; set; }
        public float MaxAltitude { get; set; }



        public NewSpeedAndPositionEventArgs(DateTime startTime, float speed, float maxSpeed, float distanceTraveled, float altitude, float maxAltitude,string actualPath)
        {
            StartTime = startTime;
            Speed = speed;
            MaxSpeed = maxSpeed;
            DistanceTraveled = distanceTraveled;
            Altitude = altitude;
            MaxAltitude = maxAltitude;
            ActualPath = actualPath;
        }
    }
}
