/*
 * Shows the terms-of-use page in the inherited web view, with JavaScript enabled and this activity
 * exposed to page scripts as CSharp. The page calls Accept to close it; no result is set.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using App3.Droid.Activities;
using Java.Interop;
using App3.Domain;

namespace App3.Droid.Activities
{
    [Activity(Label = "Terms Of Use")]
    public class TermsOfUseWebActivity : MyWebActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
          
            base.OnCreate(savedInstanceState);

            web_view.Settings.JavaScriptEnabled = true;

            web_view.SetWebViewClient(new MyWebViewClient(this));

            web_view.AddJavascriptInterface(this, "CSharp");


            // With no arguments the address comes back unchanged unless it contains braces.
            string url = string.Format(ProjectUtility.TermsOfuse);

            web_view.LoadUrl(url);

         
        }

        [JavascriptInterface]
        [Export]
        public void Accept()
        {
            Finish();
        }
    }
}
