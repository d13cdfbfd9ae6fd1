using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using App3.Droid.Activities;
using App3.Domain;
using Java.Interop;

namespace App3.Droid.Activities
{
    /// <summary>
    /// Lists maps in the inherited web view, loading a URL formatted with the integer value of
    /// ProjectUtility.AppBuilded, and exposes this activity to the page as CSharp. Page script
    /// calls Download to open FreeMapActivity for the chosen map id, or GoToPlayStore to open a
    /// link with a view intent. When FreeMapActivity comes back Ok for the download request, this
    /// activity also returns Ok and closes, passing the result up to whoever started it.
    /// </summary>
    [Activity(Label = "Select Map")]
    public class ShowMapsWebActivity : MyWebActivity
    {   
       
        /// <summary>
        /// Request code sent with the FreeMapActivity start and matched again in OnActivityResult.
        /// </summary>
        static readonly int DOWNLOAD_MAP = 0;
        static readonly int GOTOLINK = 1;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);          
         
            web_view.Settings.JavaScriptEnabled = true;

            web_view.SetWebViewClient(new MyWebViewClient(this));

            web_view.AddJavascriptInterface(this, "CSharp");

            string url = string.Format(ProjectUtility.ShowMapsDroid,(int)ProjectUtility.AppBuilded);

            web_view.LoadUrl(url);

        
        }


        [JavascriptInterface]
        [Export]
        public void Download (string ID)
        {
            Intent i;
         
            // The page may pass the id wrapped in quotes or backslashes, so a quoted "12" becomes
            // 12; ToInt16 throws if what remains is not a number in short range.
            int FreeMapID = System.Convert.ToInt16(ID.Replace("\\", "").Replace("\"", ""));

            i = new Intent(this, typeof(FreeMapActivity));
            i.PutExtra(FreeMapActivity.FREEMAP_ID, FreeMapID);
            i.AddFlags(ActivityFlags.ReorderToFront);

            StartActivityForResult(i, ShowMapsWebActivity.DOWNLOAD_MAP);
        }

        [JavascriptInterface]
        [Export]
        public void GoToPlayStore(string link)
        {                  
       
            var i = new Intent(Intent.ActionView, Android.Net.Uri.Parse(link));
            i.AddFlags(ActivityFlags.ReorderToFront);
            StartActivity(i);
        }


        protected override void OnActivityResult(
        int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if ((resultCode == Result.Ok) && (requestCode ==
                ShowMapsWebActivity.DOWNLOAD_MAP))
            {
                SetResult(Result.Ok);
                Finish();
            }
        }

        
    }
}
