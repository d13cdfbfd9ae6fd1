using System;
using System.Net;
using Android.App;
using Android.OS;
using Android.Webkit;
using App3.Domain;
using App3.JsonCommunication;

namespace App3.Droid.Activities
{
    /// <summary>
    /// The account's sign-in page. Once a page away from it has loaded with the server's cookies set, they become the
    /// app's (JSAuthenticator keeps them in its file) and the screen closes.
    /// </summary>
    [Activity(Label = "Account")]
    public class LoginActivity : MyWebActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            web_view.Settings.JavaScriptEnabled = true;
            web_view.SetWebViewClient(new MyWebViewClient(this));
            web_view.LoadUrl(ProjectUtility.Login);
        }

        public override void OnLoadedPage()
        {
            base.OnLoadedPage();
            var cookies = CookieManager.Instance.GetCookie(ProjectUtility.Domain);
            if (cookies == null || web_view.Url == ProjectUtility.Login)
                return;
            var container = new CookieContainer();
            container.SetCookies(new Uri(ProjectUtility.Domain), cookies.Replace(';', ','));
            JSAuthenticator.CookiesContainer = container;
            Finish();
        }
    }
}
