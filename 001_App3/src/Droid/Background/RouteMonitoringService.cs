using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Newtonsoft.Json;

namespace ServicesDemo3
{
    /// <summary>
    /// Records a run in the background with 003's RouteMonitoring: START_SERVICE, STOP_SERVICE and
    /// PHOTO_CAPTURED come in; each position (LOCATIONMESSAGE), the state every second
    /// (PERIODICMESSAGE) and the saved run (IDRUNSAVED) go out as local broadcasts.
    /// </summary>
    [Service]
    public class RouteMonitoringService : Service
    {
        App3.RouteMonitoring monitoring;
        Timer periodic;

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if (monitoring == null)
            {
                monitoring = App3.RouteMonitoring.Instance;
                monitoring.NewSpeedAndPosition += (s, e) => Send(new Intent("LOCATIONMESSAGE").PutExtra("Location", JsonConvert.SerializeObject(e)));
            }
            switch (intent.Action)
            {
                case "START_SERVICE":
                    monitoring.Start();
                    periodic = new Timer(_ => Send(new Intent("PERIODICMESSAGE")
                        .PutExtra("MonitoringState", JsonConvert.SerializeObject(monitoring.MonitoringStatus))
                        .PutExtra("TimeElapsed", JsonConvert.SerializeObject(monitoring.GetTimeElapsed()))), null, 0, 1000);
                    break;
                case "STOP_SERVICE":
                    periodic?.Dispose();
                    monitoring.Stop();
                    Send(new Intent("IDRUNSAVED").PutExtra("RunID", monitoring.LastrecID ?? -1).PutExtra("SavedFilePath", monitoring.FilePath));
                    StopSelf();
                    break;
                case "PHOTO_CAPTURED":
                    monitoring.PhotoCaptured(intent.GetStringExtra("PhotoPath"));
                    break;
            }
            return StartCommandResult.Sticky;
        }

        void Send(Intent intent)
        {
            Android.Support.V4.Content.LocalBroadcastManager.GetInstance(this).SendBroadcast(intent);
        }
    }
}
