/*
 * Turns a STOPSERVICE broadcast into a DISCONNECT command sent to TeamLocationService, and ignores
 * any other action. The disconnect intent is built once in the constructor and reused for every
 * broadcast.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Java.Lang;

namespace App3.Droid.Background.TeamLocation
{
    [BroadcastReceiver]
    public class NotificationBroadcastReceiver : BroadcastReceiver
    {
        Intent disconnectintent;
        public NotificationBroadcastReceiver()
        {
            disconnectintent = new Intent(Application.Context, typeof(TeamLocationService));
            disconnectintent.SetAction(TeamLocationService.DISCONNECT);
        }

        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action == TeamLocationService.STOPSERVICE)
            {
                Application.Context.StartService(disconnectintent);
            }
        }
    }
}
