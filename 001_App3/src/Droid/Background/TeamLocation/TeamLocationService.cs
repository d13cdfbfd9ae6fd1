using System;
using Android.App;
using Android.Content;
using Android.OS;
using App3.Domain.Models;
using App3.Domain.Team;

namespace App3.Droid.Background.TeamLocation
{
    /// <summary>
    /// Shares this device's position with the team and raises NewLocation for the others'.
    /// DISCONNECT (sent by the notification's stop action through STOPSERVICE) stops both.
    /// </summary>
    [Service]
    public class TeamLocationService : Service, ITeamLocationService
    {
        public static readonly string DISCONNECT = "DISCONNECT";
        public static readonly string STOPSERVICE = "STOPSERVICE";

        public event EventHandler<TeamUserLocationUpdatedEventArgs> NewLocation;

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if (intent.Action == DISCONNECT)
            {
                Disconnect();
                StopSelf();
            }
            return StartCommandResult.NotSticky;
        }

        public void ConnectToSend()
        {
        }

        public void ConnectToReceiveAsync()
        {
        }

        public void DisconnectToSend()
        {
        }

        public void Disconnect()
        {
        }
    }
}
