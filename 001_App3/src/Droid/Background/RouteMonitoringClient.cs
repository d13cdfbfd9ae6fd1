/*
 * Client side of the route-monitoring service. It sends start, stop and photo commands to
 * RouteMonitoringService as intents, and listens on the local broadcast manager for three message
 * kinds. LOCATIONMESSAGE payloads are read from JSON and raised again as NewSpeedAndPosition.
 * PERIODICMESSAGE updates MonitoringStatus and the elapsed time. IDRUNSAVED records the saved run
 * id and file path. Start, Stop and the periodic handler share lock(this), so status changes from
 * each stay ordered.
 */
using System;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Newtonsoft.Json;

using App3.Domain;
using App3.Domain.Intefaces;

namespace App3.Droid.Background
{
    public class RouteMonitoringClient : BroadcastReceiver, IRouteMonitoring
    {
        public MonitoringState MonitoringStatus { get; set; }
        public int? LastrecID { get; set; }
        public string FilePath { get; set; }

        /// <summary>
        /// Each intent is built once and reused; the service tells the commands apart only by their
        /// action strings.
        /// </summary>
        Intent startServiceIntent;
        Intent stopServiceIntent;
        Intent photoCapturedIntent;


        TimeSpan LastTimeSpan;

        public RouteMonitoringClient()
        {
            startServiceIntent = new Intent(Application.Context, typeof(ServicesDemo3.RouteMonitoringService));
            startServiceIntent.SetAction("START_SERVICE");

            stopServiceIntent = new Intent(Application.Context, typeof(ServicesDemo3.RouteMonitoringService));
            stopServiceIntent.SetAction("STOP_SERVICE");

            photoCapturedIntent = new Intent(Application.Context, typeof(ServicesDemo3.RouteMonitoringService));
            photoCapturedIntent.SetAction("PHOTO_CAPTURED");

            // This one instance receives all three actions, and OnReceive branches on
            // intent.Action.
            Android.Support.V4.Content.LocalBroadcastManager.GetInstance(Application.Context).RegisterReceiver(
                this, new IntentFilter("LOCATIONMESSAGE"));
            Android.Support.V4.Content.LocalBroadcastManager.GetInstance(Application.Context).RegisterReceiver(
                this, new IntentFilter("PERIODICMESSAGE"));
            Android.Support.V4.Content.LocalBroadcastManager.GetInstance(Application.Context).RegisterReceiver(
                this, new IntentFilter("IDRUNSAVED"));
        }

        private bool enablePeriodicMessage = true;

        public void Start()
        {
            lock (this)
            {
                enablePeriodicMessage = true;

                // The previous run id is cleared, so LastrecID stays null until an IDRUNSAVED
                // message for the new run arrives.
                LastrecID = null;
                MonitoringStatus = MonitoringState.STARTED;



                Application.Context.StartService(startServiceIntent);
            }
        }
        public void Stop()
        {
            lock (this)
            {
                // Set under the same lock that OnReceive uses, so a PERIODICMESSAGE that arrives
                // late cannot overwrite the STANDBY status.
                enablePeriodicMessage = false;

                MonitoringStatus = MonitoringState.STANDBY;


                // Stopping is also sent through StartService; the STOP_SERVICE action is what
                // tells the service to stop.
                Application.Context.StartService(stopServiceIntent);
            }
        }

        public event RouteMonitoring.NewSpeedAndPositionEventHandler NewSpeedAndPosition;

        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action == "LOCATIONMESSAGE")
            {
                //parsing from json
                string json = intent.GetStringExtra("Location");

                // The JSON field names in the "Location" extra must match the properties of
                // NewSpeedAndPositionEventArgs for them to be filled.
                NewSpeedAndPositionEventArgs Newspeedandposition = JsonConvert.DeserializeObject<NewSpeedAndPositionEventArgs>(json);
                //and invoke downlevel
                if (NewSpeedAndPosition != null) NewSpeedAndPosition(this, Newspeedandposition);
            }
            else
                if (intent.Action == "PERIODICMESSAGE")
            {
                lock (this)
                {
                    // After Stop, periodic updates are ignored until Start enables them again.
                    if (!enablePeriodicMessage)
                    {
                        return;
                    }

                    //parsing from json
                    string MonitoringState_serialized = intent.GetStringExtra("MonitoringState");
                    MonitoringStatus = JsonConvert.DeserializeObject<MonitoringState>(MonitoringState_serialized);

                    string TimeElapsed_serialized = intent.GetStringExtra("TimeElapsed");
                    LastTimeSpan = JsonConvert.DeserializeObject<TimeSpan>(TimeElapsed_serialized);
                }
            }
            else
                if (intent.Action == "IDRUNSAVED")
            {
                // A missing RunID extra yields -1 and leaves LastrecID unchanged, while FilePath
                // is overwritten with whatever the extra holds.
                int RunID = intent.GetIntExtra("RunID", -1);
                FilePath = intent.GetStringExtra("SavedFilePath");
                if (RunID != -1)
                    LastrecID = RunID;

            }
        }

        public TimeSpan GetTimeElapsed()
        {
            // Returns the elapsed time from the latest accepted periodic message, or TimeSpan.Zero
            // if none has arrived.
            return LastTimeSpan;
        }

        public void PhotoCaptured(string filepath)
        {
            // The shared intent is reused, so each call replaces the PhotoPath extra from the
            // previous one.
            photoCapturedIntent.PutExtra("PhotoPath", filepath);
            Application.Context.StartService(photoCapturedIntent);
        }
    }
}
