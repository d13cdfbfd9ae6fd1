using Android.App;
using Android.OS;
using App3.Domain;

namespace App3.Droid.Activities
{
    /// <summary>
    /// The account's sign-in page.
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
    }
}
