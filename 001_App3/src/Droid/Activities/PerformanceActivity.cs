/*
 * Shows a performance page in the inherited web view, with JavaScript enabled and this activity
 * exposed to page scripts as CSharp. OnCreate builds the address from the PerformanceID intent
 * extra. The Back key walks back through web history before closing. Page script can call ShareURL
 * to open the system share sheet.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using App3.Domain;
namespace App3.Droid.Activities
{
    [Activity(Label = "Share")]
    class PerformanceActivity : MyWebActivity
    {
        /// <summary>
        /// Intent extra key whose string value is formatted into the performance URL.
        /// </summary>
        public static readonly string PerformanceID = "PerformanceID";
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

           

            web_view.Settings.JavaScriptEnabled = true;

            web_view.SetWebViewClient(new MyWebViewClient(this));

            string pkey = Intent.GetStringExtra(PerformanceID);

            // Registered before LoadUrl so the loaded page can already call CSharp.ShareURL.
            web_view.AddJavascriptInterface(this, "CSharp");
           
            string url = string.Format(ProjectUtility.PerformanceURL, pkey); 

            web_view.LoadUrl(url);

           

        }

        public override bool OnKeyDown(
            [GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            // Every key-down is consumed: Back goes back in web history, or finishes once there is
            // none, and other keys do nothing; only non-down actions reach the base class.
            if (e.Action == KeyEventActions.Down)
            {
                if (keyCode == Keycode.Back)
                    if (web_view.CanGoBack())
                        web_view.GoBack();
                    else Finish();

                return true;
            }

            return (base.OnKeyDown(keyCode, e));
        }

        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export()]

        public async void ShareURL(string urltoshare)
        {
            await Xamarin.Essentials.Share.RequestAsync(new Xamarin.Essentials.ShareTextRequest
            {
                Text = urltoshare,
                Title = "Hi, that's my ski performace info in " + Map.ActualMap.MapDisplayName,
                Uri = urltoshare

            }) ; 
        }
    }
}
