using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Webkit;
using App3.Domain;

namespace App3.Droid.Activities
{
    /// <summary>
    /// A screen that is one web page: web_view is its content, and a spinner shows while a page loads.
    /// </summary>
    public class MyWebActivity : Activity, ILoadingPageActivity
    {
        protected WebView web_view;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            web_view = new WebView(this);
            SetContentView(web_view);
        }

        public virtual void OnStartPage()
        {
            ProjectUtility.DeviceUtility.ShowSpinner(this, "Loading..");
        }

        public virtual void OnLoadedPage()
        {
            ProjectUtility.DeviceUtility.HideSpinner(this);
        }
    }

    /// <summary>
    /// Tells the screen when its page starts and finishes loading.
    /// </summary>
    public class MyWebViewClient : WebViewClient
    {
        readonly ILoadingPageActivity activity;

        public MyWebViewClient(ILoadingPageActivity activity)
        {
            this.activity = activity;
        }

        public override void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);
            activity?.OnStartPage();
        }

        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);
            activity?.OnLoadedPage();
        }
    }

    public class MyWebChromeClient : WebChromeClient
    {
        readonly Activity activity;

        public MyWebChromeClient(Activity activity)
        {
            this.activity = activity;
        }
    }

    /// <summary>
    /// A list screen whose rows are written in the app's font.
    /// </summary>
    public class FontListActivity : ListActivity
    {
        public override void SetContentView(int layoutResID)
        {
            base.SetContentView(layoutResID);
            var fonts = MvvmCross.Mvx.IoCProvider.Resolve<GLRendering.GLComponents.Interfaces.IUtilityDomain>();
            DroidUtilityStatic.OverrideFonts(this, ListView, Typeface.CreateFromAsset(Assets, fonts.FontToUseRegular));
        }
    }
}
