/*
 * Shares this device's position with the selected room and reports the positions of other room
 * members. ConnectToSend hooks SendLocation to the resolved location manager, so each position
 * update is posted to the room. It also posts an ongoing notification whose Stop action broadcasts
 * STOPSERVICE. ConnectToReceiveAsync starts a background loop that polls the room every 2000 ms,
 * matches each location to a visible local user and raises NewLocation. Disconnect undoes both,
 * and a DISCONNECT intent calls it on the instance registered with the IoC container before
 * stopping the service.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using App3.Domain;
using App3.Domain.Intefaces;
using App3.Domain.JSONCommunication;
using App3.Domain.Models;
using App3.Domain.sqlite;
using App3.Domain.Team;
using MvvmCross;

namespace App3.Droid.Background.TeamLocation
{
    /// <summary>
    /// Shares this device's position with the team's room (SELECTEDROOMID) and raises NewLocation
    /// for the positions of the others shown on the map, asked of the server every two seconds.
    /// While the position is shared an ongoing notification shows; DISCONNECT (sent by its stop action through
    /// STOPSERVICE) stops both.
    /// </summary>
    [Service]
    public class TeamLocationService : Service, ITeamLocationService
    {
        public static readonly string DISCONNECT = "DISCONNECT";
        public static readonly string STOPSERVICE = "STOPSERVICE";
        const int NotificationID = 1;

        public event EventHandler<TeamUserLocationUpdatedEventArgs> NewLocation;

        ILocationManager locationManager;
        CancellationTokenSource receiving;

        /// <summary>
        /// Falls back to "0" when no room is stored in configuration.
        /// </summary>
        static string RoomID => ProjectUtility.GetConfigString(ConfigurationHelper.SELECTEDROOMID) ?? "0";

        static NotificationManager Notifications => (NotificationManager)Application.Context.GetSystemService(NotificationService);

        public override IBinder OnBind(Intent intent)
        {
            // Returning null means no client can bind; the service is driven only through intents
            // and the ITeamLocationService calls.
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if (intent.Action == DISCONNECT)
            {
                // The app's client is the registered instance, not the one Android made for this intent.
                Mvx.IoCProvider.Resolve<ITeamLocationService>().Disconnect();
                StopSelf();
            }
            return StartCommandResult.NotSticky;
        }

        public void ConnectToSend()
        {
            locationManager = Mvx.IoCProvider.Resolve<ILocationManager>();
            // Removing before adding leaves one subscription, so calling ConnectToSend twice does
            // not send each position twice.
            locationManager.LocationUpdated -= SendLocation;
            locationManager.LocationUpdated += SendLocation;

            var stop = new Intent(Application.Context, typeof(NotificationBroadcastReceiver));
            stop.SetAction(STOPSERVICE);
            var notification = new Notification.Builder(Application.Context)
                .SetContentTitle("3DSkitracks")
                .SetContentText("Your position is shared with the room")
                .SetSmallIcon(Resource.Drawable.bunner)
                .SetOngoing(true)
                .AddAction(0, "Stop", PendingIntent.GetBroadcast(Application.Context, 0, stop, PendingIntentFlags.UpdateCurrent))
                .Build();
            // The notification uses the same ID that DisconnectToSend cancels, so a repeated call
            // replaces it rather than adding a second one.
            Notifications.Notify(NotificationID, notification);
        }

        void SendLocation(object sender, LocationUpdatedEventArgs e)
        {
            TeamLocationRequest.SendAsync(RoomID, e.Location);
        }

        public void ConnectToReceiveAsync()
        {
            // A second call while a loop runs does nothing; only Disconnect clears receiving so
            // that a new loop can start.
            if (receiving != null)
                return;
            receiving = new CancellationTokenSource();
            // The loop holds its own token, so it still sees its cancellation after Disconnect
            // sets receiving to null.
            var token = receiving.Token;
            Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    // Visible users are read again on every pass, so changes to the local table
                    // apply at the next poll.
                    var users = DBTeamUserWrapper.GetVisibleUsers().ToList();
                    foreach (var location in await TeamLocationRequest.GetAsync(RoomID))
                    {
                        // The user as this device keeps it (its row ID names the photo file).
                        location.User = users.FirstOrDefault(u => u.TeamUserID == location.User?.TeamUserID);
                        // Locations without a matching local user are dropped, and checking the
                        // token again stops events mid-batch once cancelled.
                        if (location.User != null && !token.IsCancellationRequested)
                            NewLocation?.Invoke(this, location);
                    }
                    // The delay ignores the token, so a cancelled loop ends only after its current
                    // wait.
                    await Task.Delay(2000);
                }
            });
        }

        public void DisconnectToSend()
        {
            // locationManager is null until ConnectToSend has run.
            if (locationManager != null)
                locationManager.LocationUpdated -= SendLocation;
            Notifications.Cancel(NotificationID);
        }

        public void Disconnect()
        {
            DisconnectToSend();
            receiving?.Cancel();
            receiving = null;
        }
    }
}
