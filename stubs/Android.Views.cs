// Stand-in for Mono.Android's Android.Views, Android.Widget and Android.Webkit: a view tree built from the app's
// layout XML (Resources/layout), menus from its menu XML, list adapters, tabs, toasts, key and touch events, and a
// WebView that fetches pages over HTTP (posting their forms from the console), keeps their cookies (CookieManager) and
// exposes the page's JS bridge objects to the device console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Stubs;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }

        public Context Context { get; }
        internal int Id { get; set; }
        public ViewStates Visibility { get; set; }

        public T FindViewById<T>(int id) where T : View => (T)Find(id);

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }

        public virtual bool OnTouchEvent(MotionEvent e) => false;

        internal virtual View Find(int id) => Id == id ? this : null;

        internal virtual IEnumerable<View> Tree() => new[] { this };

        /// <summary>The text the user reads in this view.</summary>
        internal virtual IEnumerable<string> Describe() => Enumerable.Empty<string>();
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        internal void AddView(View child) => children.Add(child);

        internal override View Find(int id) => base.Find(id) ?? children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

        internal override IEnumerable<View> Tree() => base.Tree().Concat(children.SelectMany(c => c.Tree()));

        internal override IEnumerable<string> Describe() => Visibility == ViewStates.Visible ? children.SelectMany(c => c.Describe()) : Enumerable.Empty<string>();
    }

    // Builds views from Resources/layout/NAME.xml: each element becomes the widget of that name (or a plain
    // View/ViewGroup), with its android:id, text, visibility and checked state.
    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;

        internal LayoutInflater(Context context) { this.context = context; }

        public View Inflate(int resource, ViewGroup root)
        {
            var name = Device.ResourceName("Layout", resource);
            var file = Device.ResourceFile("layout", name);
            if (file == null)
                throw new FileNotFoundException("Layout resource 0x" + resource.ToString("x") + " (" + name + ") not found in Resources/layout");
            var view = Build(XDocument.Load(file).Root);
            if (root == null)
                return view;
            root.AddView(view);
            return root;
        }

        View Build(XElement e)
        {
            var name = e.Name.LocalName.Split('.').Last();
            // An element that names no known widget falls back to View or ViewGroup here;
            // Android's inflater throws InflateException for a class it cannot find.
            var type = new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." }
                .Select(ns => typeof(View).Assembly.GetType(ns + name)).FirstOrDefault(t => t != null && typeof(View).IsAssignableFrom(t))
                ?? (e.HasElements ? typeof(ViewGroup) : typeof(View));
            var view = (View)Activator.CreateInstance(type, context);
            string Attr(string n) => e.Attributes().FirstOrDefault(a => a.Name.LocalName == n)?.Value;
            var id = Attr("id");
            if (id != null)
                view.Id = Device.ResourceId("Id", id.Substring(id.IndexOf('/') + 1));
            var visibility = Attr("visibility");
            view.Visibility = visibility == "gone" ? ViewStates.Gone : visibility == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            if (view is Android.Widget.TextView text)
                text.Text = Attr("text") ?? "";
            if (view is Android.Widget.CompoundButton button)
                button.Checked = Attr("checked") == "true";
            if (view is ViewGroup group)
                foreach (var child in e.Elements())
                    group.AddView(Build(child));
            return view;
        }
    }

    public interface IMenu : Android.Runtime.IJavaObject
    {
        IMenuItem FindItem(int id);
    }

    public interface IMenuItem : Android.Runtime.IJavaObject
    {
        int ItemId { get; }
        IMenuItem SetVisible(bool visible);
        IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener menuItemClickListener);
    }

    public interface IMenuItemOnMenuItemClickListener : Android.Runtime.IJavaObject
    {
        bool OnMenuItemClick(IMenuItem item);
    }

    internal class Menu : Java.Lang.Object, IMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();

        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);

        internal void PrintItems()
        {
            var shown = Items.Where(i => i.Visible).Select(i => i.Name + " \"" + i.Title + "\"").ToList();
            if (shown.Count > 0)
                Device.Print("  menu (menu ID): " + string.Join(", ", shown));
        }

        internal bool Click(string idOrName)
        {
            var item = Items.FirstOrDefault(i => i.Visible && (i.Name == idOrName || i.ItemId.ToString() == idOrName));
            item?.Listener?.OnMenuItemClick(item);
            return item != null;
        }
    }

    internal class MenuItem : Java.Lang.Object, IMenuItem
    {
        internal string Name, Title;
        internal bool Visible = true;
        internal IMenuItemOnMenuItemClickListener Listener;

        public int ItemId { get; internal set; }

        public IMenuItem SetVisible(bool visible)
        {
            Visible = visible;
            return this;
        }

        public IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener menuItemClickListener)
        {
            Listener = menuItemClickListener;
            return this;
        }
    }

    // Reads Resources/menu/NAME.xml: <item android:id android:title android:visible>, also inside <group>.
    public class MenuInflater : Java.Lang.Object
    {
        public void Inflate(int menuRes, IMenu menu)
        {
            var name = Device.ResourceName("Menu", menuRes);
            var file = Device.ResourceFile("menu", name);
            if (file == null)
                throw new FileNotFoundException("Menu resource 0x" + menuRes.ToString("x") + " (" + name + ") not found in Resources/menu");
            foreach (var e in XDocument.Load(file).Descendants().Where(e => e.Name.LocalName == "item"))
            {
                string Attr(string n) => e.Attributes().FirstOrDefault(a => a.Name.LocalName == n)?.Value;
                // Titles are taken verbatim, so an @string reference stays as text, and an item
                // without a title is given its id name; Android resolves the reference and leaves
                // an untitled item without a title.
                var id = Attr("id") ?? "";
                var itemName = id.Substring(id.IndexOf('/') + 1);
                ((Menu)menu).Items.Add(new MenuItem
                {
                    Name = itemName,
                    ItemId = Device.ResourceId("Id", itemName),
                    Title = Attr("title") ?? itemName,
                    Visible = Attr("visible") != "false"
                });
            }
        }
    }

    public enum Keycode { Back = 4 }

    public enum KeyEventActions { Down = 0 }

    public class KeyEvent : Java.Lang.Object
    {
        /// <summary>
        /// The key code is dropped; Android's KeyEvent keeps it as KeyCode.
        /// </summary>
        public KeyEvent(KeyEventActions action, Keycode code) { Action = action; }

        public KeyEventActions Action { get; }
    }

    public enum MotionEventActions
    {
        Down = 0, Up = 1, Move = 2, Cancel = 3, Outside = 4, PointerDown = 5, PointerUp = 6,
        Pointer2Down = 0x105, Pointer2Up = 0x106
    }

    public class MotionEvent : Java.Lang.Object
    {
        readonly float[] xs, ys;

        internal MotionEvent(MotionEventActions action, float[] xs, float[] ys)
        {
            Action = action;
            this.xs = xs;
            this.ys = ys;
        }

        public MotionEventActions Action { get; }

        public float GetX() => xs[0];
        public float GetY() => ys[0];
        public float GetX(int pointerIndex) => xs[pointerIndex];
        public float GetY(int pointerIndex) => ys[pointerIndex];
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context) { }

        public string Text { get; set; } = "";
        internal Typeface Typeface { get; private set; }

        /// <summary>
        /// The style is ignored; Android applies it to the typeface and fakes bold or italic where
        /// the font lacks them.
        /// </summary>
        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = tf;

        internal override IEnumerable<string> Describe()
        {
            if (Visibility == ViewStates.Visible && Text.Length > 0)
                yield return Text;
        }
    }

    public class CompoundButton : TextView
    {
        public CompoundButton(Context context) : base(context) { }

        bool isChecked;

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }

            public bool IsChecked { get; }
        }

        internal override IEnumerable<string> Describe() =>
            Visibility == ViewStates.Visible ? new[] { (Checked ? "[x] " : "[ ] ") + Text } : Enumerable.Empty<string>();
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        internal Bitmap Bitmap { get; private set; }

        public void SetImageBitmap(Bitmap bm) => Bitmap = bm;
    }

    public class ListView : ViewGroup
    {
        public ListView(Context context) : base(context) { }
    }

    public class SearchView : ViewGroup
    {
        public SearchView(Context context) : base(context) { }
    }

    public interface IListAdapter : Android.Runtime.IJavaObject
    {
        int Count { get; }
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        internal event Action Changed;

        public abstract int Count { get; }
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    // Tabs of a TabActivity: each tab's content is an activity, created when the tab is first shown.
    public class TabHost : ViewGroup
    {
        readonly List<TabSpec> tabs = new List<TabSpec>();
        int current = -1;

        public TabHost(Context context) : base(context) { }

        public TabSpec NewTabSpec(string tag) => new TabSpec(tag);

        /// <summary>
        /// The first tab becomes current only once the activity has resumed, through Show;
        /// Android's TabHost makes the first added tab current at once.
        /// </summary>
        public void AddTab(TabSpec tabSpec) => Device.RunOnUi(() =>
        {
            tabs.Add(tabSpec);
            if (((Activity)Context).IsResumed)
                Show();
        });

        // The first tab shows when the activity shows.
        internal void Show()
        {
            if (current < 0 && tabs.Count > 0)
                CurrentTab = 0;
            else
                PrintTabs();
        }

        internal int CurrentTab
        {
            get => current;
            set
            {
                if (value < 0 || value >= tabs.Count)
                {
                    Device.Print("(no tab " + value + ")");
                    return;
                }
                CurrentActivity?.PerformPause();
                current = value;
                var tab = tabs[value];
                PrintTabs();
                if (tab.Activity == null && tab.Content?.ComponentType != null)
                {
                    tab.Activity = (Activity)Device.Create(tab.Content.ComponentType);
                    tab.Activity.Intent = tab.Content;
                    tab.Activity.Parent = (Activity)Context;
                    tab.Activity.PerformCreate();
                }
                tab.Activity?.PerformResume();
            }
        }

        internal Activity CurrentActivity => current >= 0 ? tabs[current].Activity : null;

        internal void PrintTabs() =>
            Device.Print("  tabs (tab N): " + string.Join("  ", tabs.Select((t, i) => (i == current ? "*" : "") + "[" + i + "] " + t.Label)));

        public class TabSpec : Java.Lang.Object
        {
            internal string Label;
            internal Intent Content;
            internal Activity Activity;

            internal TabSpec(string tag) { Label = tag; }

            public TabSpec SetIndicator(string label, Drawable icon)
            {
                Label = label;
                return this;
            }

            public TabSpec SetContent(Intent intent)
            {
                Content = intent;
                return this;
            }
        }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        readonly string text;

        Toast(string text) { this.text = text; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        /// <summary>
        /// The duration is ignored and the text is printed at once; Android queues the toast and
        /// shows it for the short or long time.
        /// </summary>
        public void Show() => Device.Print("toast: " + text);
    }
}

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute { }

    public interface IValueCallback : Android.Runtime.IJavaObject
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
    }

    public class WebChromeClient : Java.Lang.Object { }

    // The WebView's cookie jar as Android shares it with the app.
    public class CookieManager : Java.Lang.Object
    {
        public static CookieManager Instance { get; } = new CookieManager();

        public string GetCookie(string url)
        {
            var header = WebView.Cookies.GetCookieHeader(new Uri(url));
            return header.Length == 0 ? null : header;
        }
    }

    // Loads pages over HTTP (one cookie jar for the device), prints what they show and the bridge calls they
    // offer; the console's "js METHOD ARGS" calls the page's bridge objects.
    public class WebView : ViewGroup
    {
        internal static readonly CookieContainer Cookies = new CookieContainer();
        internal static readonly List<WebView> All = new List<WebView>();
        static readonly HttpClient http = new HttpClient(new HttpClientHandler { CookieContainer = Cookies });

        readonly List<string> history = new List<string>();
        WebViewClient client;

        public WebView(Context context) : base(context)
        {
            lock (All)
                All.Add(this);
        }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        internal string Page { get; private set; }
        internal readonly Dictionary<string, Java.Lang.Object> Bridges = new Dictionary<string, Java.Lang.Object>();

        public void SetWebViewClient(WebViewClient client) => this.client = client;

        /// <summary>
        /// The client is ignored in this stub; Android uses it for the page's dialogs, progress and
        /// title.
        /// </summary>
        public void SetWebChromeClient(WebChromeClient client) { }

        public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName) => Bridges[interfaceName] = obj;

        public void LoadUrl(string url)
        {
            history.Add(url);
            Load(url);
        }

        public bool CanGoBack() => history.Count > 1;

        public void GoBack()
        {
            if (!CanGoBack())
                return;
            history.RemoveAt(history.Count - 1);
            Load(history.Last());
        }

        /// <summary>
        /// The script is only printed, never run, and the callback gets null; Android runs it in
        /// the page and passes the result to the callback as JSON text.
        /// </summary>
        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            Device.Print("js> " + script);
            resultCallback?.OnReceiveValue(null);
        }

        internal override IEnumerable<string> Describe()
        {
            yield return "web page: " + Url;
        }

        // The console's "submit": posts the page's form, its fields' values with the given ones put in, as a browser does.
        internal void Submit(IEnumerable<KeyValuePair<string, string>> given)
        {
            var form = Regex.Match(Page ?? "", "<form[^>]*action=\"([^\"]*)\"[^>]*>(.*?)</form>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (!form.Success)
                throw new InvalidOperationException("the page has no form");
            var fields = Regex.Matches(form.Groups[2].Value, "<input[^>]*name=\"([^\"]*)\"[^>]*>", RegexOptions.IgnoreCase).Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(Regex.Match(m.Value, "value=\"([^\"]*)\"").Groups[1].Value));
            foreach (var field in given)
                fields[field.Key] = field.Value;
            var action = new Uri(new Uri(Url), WebUtility.HtmlDecode(form.Groups[1].Value)).ToString();
            history.Add(action);
            Load(action, new FormUrlEncodedContent(fields));
        }

        void Load(string url, HttpContent form = null)
        {
            Url = url;
            Device.BeginWork();
            Device.RunOnUi(() => client?.OnPageStarted(this, url, null));
            Task.Run(async () =>
            {
                string shown;
                try
                {
                    if (!Device.Connected)
                        throw new HttpRequestException("net::ERR_INTERNET_DISCONNECTED");
                    using (var response = await (form == null ? http.GetAsync(url) : http.PostAsync(url, form)))
                    {
                        Page = await response.Content.ReadAsStringAsync();
                        Url = url = response.RequestMessage.RequestUri.ToString();
                        shown = "page: " + url + " (" + (int)response.StatusCode + ")" + Summary(Page);
                    }
                }
                catch (Exception e)
                {
                    Page = "";
                    shown = "page: " + url + " failed: " + (e.InnerException ?? e).Message;
                }
                Device.Post(() =>
                {
                    Device.Print(shown);
                    client?.OnPageFinished(this, url);
                });
                Device.EndWork();
            });
        }

        // The title, the start of the text, the bridge calls (NAME.METHOD(...)) the page's controls make, its form's fields.
        string Summary(string html)
        {
            var title = Regex.Match(html, "<title>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase).Groups[1].Value.Trim();
            var text = Regex.Replace(html, "<(script|style|title)[^>]*>.*?</\\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(text, "<[^>]+>", " "), "\\s+", " ")).Trim();
            if (text.Length > 300)
                text = text.Substring(0, 300) + "...";
            var calls = Bridges.Keys.SelectMany(name => Regex.Matches(html, Regex.Escape(name) + "\\.(\\w+)\\(([^)]*)\\)").Cast<Match>().Select(m => m.Value)).Distinct().ToList();
            var fields = Regex.Matches(html, "<input[^>]*name=\"([^\"]*)\"", RegexOptions.IgnoreCase).Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            return (title.Length > 0 ? " \"" + title + "\"" : "") + (text.Length > 0 ? "\n  text: " + text : "") +
                (calls.Count > 0 ? "\n  bridge (js METHOD ARGS): " + string.Join(", ", calls) : "") +
                (fields.Count > 0 ? "\n  form (submit NAME=VALUE ...): " + string.Join(", ", fields) : "");
        }
    }
}
