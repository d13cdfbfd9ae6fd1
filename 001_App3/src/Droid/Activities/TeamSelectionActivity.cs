using Android.App;
using Android.OS;
using Android.Webkit;
using App3.Domain;
using App3.Domain.Controllers;
using App3.Domain.Intefaces;
using App3.Domain.Views.interfaces;
using Java.Interop;
using MvvmCross;

namespace App3.Droid.Activities
{
    /// <summary>
    /// The team screen: TeamSelectionController's page, whose buttons choose the friends shown on the
    /// map, the room and whether this device shares its position.
    /// </summary>
    [Activity(Label = "Team")]
    public class TeamSelectionActivity : MyWebActivity, IJavascriptExecutor
    {
        TeamSelectionController teamSelectionController;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            teamSelectionController = new TeamSelectionController(this, Mvx.IoCProvider.Resolve<IProductManager>());
            web_view.Settings.JavaScriptEnabled = true;
            web_view.SetWebViewClient(new MyWebViewClient(this));
            web_view.AddJavascriptInterface(this, "CSharp");
            web_view.LoadUrl(teamSelectionController.GetUrl());
        }

        public void ExecuteJavascript(string javascript)
        {
            web_view.EvaluateJavascript(javascript, null);
        }

        [Export]
        [JavascriptInterface]
        public void SetVisibleUsers(string json)
        {
            teamSelectionController.SetVisibleUsers(json);
        }

        [Export]
        [JavascriptInterface]
        public void SetShareMyPosition(string value)
        {
            teamSelectionController.SetShareMyPosition(value);
        }

        [Export]
        [JavascriptInterface]
        public void SetSelectedRoomID(string roomid)
        {
            teamSelectionController.SetSelectedRoomID(roomid);
        }

        [Export]
        [JavascriptInterface]
        public void ShowNewNewUserQR()
        {
            teamSelectionController.ShowNewNewUserQR();
        }
    }

    /// <summary>
    /// The performances of the team's room (extra RoomID), as the server's page shows them.
    /// </summary>
    [Activity(Label = "Team performance")]
    public class TeamPerformanceActivity : MyWebActivity
    {
        public static readonly string RoomID = "RoomID";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            web_view.SetWebViewClient(new MyWebViewClient(this));
            web_view.LoadUrl(string.Format(ProjectUtility.PerformanceTeamURL, Intent.GetStringExtra(RoomID)));
        }
    }
}
