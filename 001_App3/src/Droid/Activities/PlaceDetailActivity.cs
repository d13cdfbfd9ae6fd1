using Android.App;
using Android.Content;
using Android.OS;
using Android.Webkit;
using App3.Domain;
using Java.Interop;

namespace App3.Droid.Activities
{
    /// <summary>
    /// The page of a place (IMapView.LaunchPlaceDetail); its "show on map" button returns the place's PLACEID.
    /// </summary>
    [Activity(Label = "Place")]
    public class PlaceDetailActivity : MyWebActivity
    {
        public static readonly string PLACEID = "PLACEID";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            web_view.Settings.JavaScriptEnabled = true;
            web_view.SetWebViewClient(new MyWebViewClient(this));
            web_view.AddJavascriptInterface(this, "CSharp");
            web_view.LoadUrl(string.Format(ProjectUtility.GooglePlaceDetail, Intent.GetIntExtra(PLACEID, -1)));
        }

        [JavascriptInterface]
        [Export]
        public void ShowDetailOnMap()
        {
            SetResult(Result.Ok, new Intent().PutExtra(PLACEID, Intent.GetIntExtra(PLACEID, -1)));
            Finish();
        }
    }
}
