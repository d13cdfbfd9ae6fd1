/*
 * Hosts a web page that lists downloadable maps and links it to native code in both directions.
 * The page calls the exported methods through the JavaScript object "CSharp", and native code
 * sends state back by running BuyMapController script in the web view. OnCreate has to run first,
 * because it builds the product manager, the DownloadMapController (which gets this activity as
 * its view) and the JavaScript bridge. OnStart then loads the map list URL, adding the last known
 * location when there is one. Purchases go through the in-app billing plugin in BuyProduct.
 * Permission requests keep a callback per permission until Android returns the result.
 */
namespace App3.Droid.Activities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Android.App;
    using Android.OS;
    using Android.Runtime;
    using Android.Webkit;
    using App3.Domain;
    using App3.Domain.Controllers;
    using App3.Domain.Controllers.Interfaces;
    using App3.Domain.Intefaces;
    using App3.Domain.JSONCommunication;
    using Plugin.CurrentActivity;
    using MvvmCross;
    using Android.Views;
    using Java.Interop;
    using Plugin.InAppBilling;
    using Plugin.InAppBilling.Abstractions;
    using Xamarin.Essentials;
    using ZXing;
    using ZXing.Mobile;
    using Android.Content;
    using Android.Content.PM;
    using App3.Models.Rooms;
    using Newtonsoft.Json;

    [Activity(Label = "SelectMapActivity",
          ParentActivity = typeof(GLMainActivity),
          ScreenOrientation = ScreenOrientation.Landscape,
          Theme = "@style/MyCustomTheme")]
    public class SelectMapActivity : MyWebActivity,IDownloadMapView
    {
        /// <summary>
        /// Resolved from the MvvmCross IoC container in OnCreate and used to convert between
        /// product types and store product IDs in both directions.
        /// </summary>
        IProductManager productManager;
        /// <summary>
        /// Controller for map download, room access and GUI refresh. It is constructed with this
        /// activity as its IDownloadMapView, which is how SetProgressDownload, UpdateGUI and
        /// Finished are reached.
        /// </summary>
        protected DownloadMapController _downloadMapController;

        public string Pricetextoneproduct { get; set; } = "";

        public string Pricetextthreeproduct { get; set; } = "";

        public string Pricetextallproduct { get; set; } = "";

        public bool DownladMapCompleted { get; set; }

        public bool GoToFreeMap { get; set; }

        /// <summary>
        /// Pending permission callbacks keyed by Android permission name. A later request for the
        /// same permission overwrites the earlier callback.
        /// </summary>
        private Dictionary<string, Action<bool>> ActionAfterPermission;

        /// <summary>
        /// Set to true only when the QR scanner starts. After that, OnStart no longer reloads the
        /// map list when the activity comes back to the foreground.
        /// </summary>
        private bool pageAlreadyLoaded;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.GoToFreeMap = false;
            // Registers this activity as the current activity for plugins that look it up through
            // CrossCurrentActivity.
            CrossCurrentActivity.Current.Activity = this as Activity;
            ActionAfterPermission = new Dictionary<string, Action<bool>>();
            productManager = Mvx.IoCProvider.Resolve<IProductManager>();
            _downloadMapController = new Domain.Controllers.DownloadMapController(this);


            web_view.Settings.JavaScriptEnabled = true;
            web_view.SetWebViewClient(new MyWebViewClient(this));
            web_view.SetWebChromeClient(new MyWebChromeClient(null));
            // Exposes this object to page script under the name "CSharp". The page calls the
            // methods marked with both Export and JavascriptInterface.
            web_view.AddJavascriptInterface(this, "CSharp");
            pageAlreadyLoaded = false;
        }

        protected override void OnStart()
        {
            base.OnStart();
            // While GoToFreeMap is true nothing is loaded. OnCreate resets it to false for each
            // new instance.
            if (this.GoToFreeMap)
                return;

            if (pageAlreadyLoaded)
                return;

            // Without a known location the plain ListMap URL is used. With one,
            // ListMapWithLocation also receives longitude and latitude as its third and fourth
            // format arguments.
            var lastLocation = _downloadMapController.GetLastLocation();
            var url = string.Format(ProjectUtility.ListMap, DownloadMapController.ComposeUrl(ProjectUtility.AvailableCountrys), (int)ProjectUtility.AppBuilded);

            if (lastLocation != null)
            {
                // The decimal point is replaced with a comma before the value goes into the URL,
                // so a longitude printed as 12.5 is sent as 12,5.
                var longpos = lastLocation.position.Longitude.ToString().Replace(".", ",");
                var latpos = lastLocation.position.Latitude.ToString().Replace(".", ",");
                url = string.Format(ProjectUtility.ListMapWithLocation,
                                      DownloadMapController.ComposeUrl(ProjectUtility.AvailableCountrys), (int)ProjectUtility.AppBuilded,
                                      longpos,
                                      latpos);
            }
            web_view.LoadUrl(url);
        }

        [Export]
        [JavascriptInterface]
        public void Buy1Map()
        {
            // Get1MapRemainToSell may return no product, and then BuyProduct receives an empty
            // product ID.
            var product = ProjectUtility.Get1MapRemainToSell();
            var productid = "";
            if (product.HasValue)
                productid = productManager.GetProductIDFromProductType(product.Value);
            BuyProduct(productid);
        }

        [Export]
        [JavascriptInterface]
        public void SetMapID(int id)
        {
            // Stores the map picked in the page on the controller, then asks the controller to
            // push the updated credit and purchase state back to the page.
            _downloadMapController.IDMap = id;
            this._downloadMapController.UpdateGUI();
        }

        [Export]
        [JavascriptInterface]
        public void Buy3Map()
        {
            BuyProduct(productManager.GetProductIDFromProductType(PRODUCTTYPE.ThreeMapUnlock));
        }

        [Export]
        [JavascriptInterface]
        public void BuyAllMap()
        {
            BuyProduct(productManager.GetProductIDFromProductType(PRODUCTTYPE.AllMapUnlock));
        }

        [Export]
        [JavascriptInterface]
        public void BuyPartyMap()
        {
            BuyProduct(productManager.GetProductIDFromProductType(PRODUCTTYPE.PartyMap));
        }


        [Export]
        [JavascriptInterface]
        public void UseQRCode()
        {
            // The scanner starts only after camera permission is granted. A denied request makes
            // the callback do nothing.
            AskPermission(async (ok) =>
            {
                if (ok)
                {
                    MobileBarcodeScanner.Initialize(Application);
                    // Leaving for the scanner and coming back runs OnStart again. This flag stops
                    // that from reloading the map list page.
                    this.pageAlreadyLoaded = true;
                    var t = new MobileBarcodeScanner();
                    var result = await t.Scan();
                    // A null scan result ends the flow with no message.
                    if (result != null)
                    {
                        Console.WriteLine("Scanned Barcode: " + result.Text);
                        AccessRoomInfoModel roomInfo;
                        try
                        {
                            // The scanned text has to deserialize as an AccessRoomInfoModel. A
                            // JsonException shows an error dialog and returns before TryAccessRoom
                            // is called.
                            roomInfo = JsonConvert.DeserializeObject<AccessRoomInfoModel>(result.Text);
                        }
                        catch (JsonException)
                        {
                            ProjectUtility.DeviceUtility.DisplayMessageDialog(this, "Error", "This qr code is not a room code!", null);
                            return;
                        }
                        _downloadMapController.TryAccessRoom(roomInfo);
                    }
                }
            }, Android.Manifest.Permission.Camera);
        }

        [Export]
        [JavascriptInterface]
        public void DownloadMap()
        {
            this._downloadMapController.DownloadMap();
        }

        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            // Every key-down event is reported as handled, not only Back. Back first steps back
            // through the web view history and closes the activity only when there is no history
            // left. Key-up events go to the base class.
            if (e.Action == KeyEventActions.Down)
            {
                if (keyCode == Keycode.Back)
                {
                    if (this.web_view.CanGoBack())
                    {
                        this.web_view.GoBack();
                    }
                    else
                    {
                        Finish();
                    }
                }
                return true;
            }
            return base.OnKeyDown(keyCode, e);
        }
        /// <summary>
        /// Reports Result.Ok to the activity that started this one, then closes.
        /// </summary>
        public void Finished()
        {
            base.SetResult(Android.App.Result.Ok);
            Finish();
        }

        /// <summary>
        /// Time the last progress value was sent to the page, used to throttle SetProgressDownload.
        /// </summary>
        private DateTime last = DateTime.Now;

        /// <summary>
        /// A value is sent only if more than 100 ms have passed since the last one sent, so values
        /// in between are dropped. perc is a fraction that is scaled for the page, so 0.5 is sent
        /// as 50. The script runs on the main thread.
        /// </summary>
        public void SetProgressDownload(float perc)
        {
            if ((DateTime.Now - last).TotalMilliseconds > 100)
            {
                ProjectUtility.DeviceUtility.InvokeOnMainThread(() =>
                {
                    web_view.EvaluateJavascript(string.Format("BuyMapController.SetProgress({0});", perc * 100), null);
                }, this);
                this.last = DateTime.Now;
            }
        }

        /// <summary>
        /// Resolves the product type, connects to billing, settles earlier purchases of the same
        /// product ID that are still owned, then starts a new purchase. The finally block
        /// disconnects on every path, including the early returns. An exception thrown inside the
        /// try block shows the generic error dialog.
        /// </summary>
        public async void BuyProduct(string product)
        {
            try
            {
                PRODUCTTYPE producttype = productManager.GetProducTypeFromUniversalProductID(product);

                // If the connection fails, a connection message is shown and the method returns.
                // The finally block still runs the disconnect.
                var ok = await CrossInAppBilling.Current.ConnectAsync(Plugin.InAppBilling.Abstractions.ItemType.InAppPurchase);
                if (!ok)
                {
                    ProjectUtility.DeviceUtility.DisplayMessageDialog(this, "Error", "Sorry, check your connection!", null);
                    return;
                }

                // Each purchase already owned under this product ID is marked as bought locally,
                // reported to ProductsRequest with quantity 1 and consumed, so the store allows
                // buying the product again.
                var latestPurchase = (await CrossInAppBilling.Current.GetPurchasesAsync(Plugin.InAppBilling.Abstractions.ItemType.InAppPurchase)).Where(item => item.ProductId == product).ToList();
                latestPurchase.ForEach(async pinfo =>
                {
                    await ProductsRequest.BuyProduct(productManager.GetUniversalProductIDFromProductType(producttype), 1);
                    // _downloadMapController.products maps the store product ID to the value
                    // SetProductIsBought takes.
                    ProjectUtility.SetProductIsBought(_downloadMapController.products[product]);
                    await CrossInAppBilling.Current.ConsumePurchaseAsync(product, pinfo.PurchaseToken);
                });

                //try purchase!

                var purchaseResult = await CrossInAppBilling.Current.PurchaseAsync(product, Plugin.InAppBilling.Abstractions.ItemType.InAppPurchase, "apppayload");

                //possibility that a null came through.
                if (purchaseResult == null)
                {
                    ProjectUtility.DeviceUtility.DisplayMessageDialog(this, "Error", "Sorry, we are unable to process your request, try later", null);
                    return;
                }
                else
                {
                    var id = purchaseResult.Id;
                    var token = purchaseResult.PurchaseToken;
                    var state = purchaseResult.State;

                    // Only the Purchased state marks the product as bought, reports it to
                    // ProductsRequest and consumes it. Any other state skips those steps and only
                    // refreshes the page.
                    if (purchaseResult.State == PurchaseState.Purchased)
                    {
                        //store product purchased
                        ProjectUtility.SetProductIsBought(_downloadMapController.products[product]);
                        await ProductsRequest.BuyProduct(productManager.GetUniversalProductIDFromProductType(producttype), 1);
                        //consume it!
                        var consumedItem = await CrossInAppBilling.Current.ConsumePurchaseAsync(product, token);
                    }
                    // The page is refreshed whether or not the purchase completed.
                    this._downloadMapController.UpdateGUI();
                }
            }
            catch (Exception)
            {
                ProjectUtility.DeviceUtility.DisplayMessageDialog(this, "Error", "Sorry, we are unable to process your request, try later", null);
            }
            finally
            {
                // Runs after success, early returns and caught exceptions alike, so every
                // ConnectAsync is paired with a DisconnectAsync.
                await CrossInAppBilling.Current.DisconnectAsync();
            }
        }

        protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Forwards activity results to the billing plugin's handler so purchases started from
            // this activity can complete.
            InAppBillingImplementation.HandleActivityResult(requestCode, resultCode, data);
        }

        public void AskInstallOrDownload(Action antionInstall, Action actionDownload)
        {
        }
        /// <summary>
        /// Sends credits and purchase flags to the page as JavaScript assignments, run on the main
        /// thread. The booleans are written as the literals true and false because a C# bool
        /// formats as True or False, which the script would not accept.
        /// </summary>
        public virtual void UpdateGUI(string displaymapname, int ncredits, bool mapBought, bool mapparty)
        {
            ProjectUtility.DeviceUtility.InvokeOnMainThread(() =>
            {
                web_view.EvaluateJavascript(string.Format("BuyMapController.Credits={0};BuyMapController.MapBought={1};BuyMapController.MapParty={2};", ncredits,
                mapBought ? "true" : "false", mapparty ? "true" : "false"), null);
            }, this);

        }

        public void AskPermissionExternalStorage(Action<bool> action)
        {
            this.AskPermission(action, Android.Manifest.Permission.WriteExternalStorage);
        }

        /// <summary>
        /// If the permission is already granted, the callback runs at once on the calling thread.
        /// Otherwise it is stored and the request uses code 0, which OnRequestPermissionsResult
        /// checks for.
        /// </summary>
        private void AskPermission(Action<bool> action, string permission)
        {
            if (this.CheckSelfPermission(permission) == Android.Content.PM.Permission.Granted)
            {
                action(true);
            }
            else
            {
                ActionAfterPermission[permission] = action;
                this.RequestPermissions(new string[] { permission }, 0);
            }
        }

        /// <summary>
        /// Each returned permission that has a stored callback invokes it with whether the
        /// permission was granted. An exception thrown by one callback is swallowed, so the
        /// remaining permissions are still handled. Callbacks stay stored after they run.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            if (requestCode == 0)
            {
                for (int i = 0; i < permissions.Length; i++)
                {
                    try
                    {
                        if (ActionAfterPermission.ContainsKey(permissions[i]))
                        {
                            ActionAfterPermission[permissions[i]](grantResults[i] == Android.Content.PM.Permission.Granted);
                        }
                    }
                    catch { }
                }
            }
        }
    }
}
