// Stand-ins for the Xamarin plug-ins the app uses: Plugin.Connectivity (the device's network, switched from the
// console), Plugin.CurrentActivity, Plugin.InAppBilling (the store answers "not purchased"; only a test may make it
// pay), and ZXing.Mobile's camera scanner (the console names an image file, ZXing.Net decodes it).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Stubs;

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static Abstractions.IConnectivity Current { get; } = new DeviceConnectivity();

        sealed class DeviceConnectivity : Abstractions.IConnectivity
        {
            public bool IsConnected => Device.Connected;
        }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new Tracker();

        sealed class Tracker : ICurrentActivity
        {
            Activity activity;

            public Activity Activity
            {
                get => activity ?? Device.Top;
                set => activity = value;
            }
        }
    }
}

namespace Plugin.InAppBilling.Abstractions
{
    public enum ItemType { InAppPurchase }

    public enum PurchaseState { Purchased }

    public class InAppBillingPurchase
    {
        public string Id { get; set; }
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public PurchaseState State { get; set; }
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync(ItemType itemType);
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload);
        Task<InAppBillingPurchase> ConsumePurchaseAsync(string productId, string purchaseToken);
    }
}

namespace Plugin.InAppBilling
{
    using Plugin.InAppBilling.Abstractions;

    public static class CrossInAppBilling
    {
        public static IInAppBilling Current { get; } = new InAppBillingImplementation();
    }

    /// <summary>The store: nothing is ever paid, unless a test sets TestPurchasesSucceed.</summary>
    public class InAppBillingImplementation : IInAppBilling
    {
        /// <summary>Set by tests only: purchases then succeed and stay owned until consumed.</summary>
        public static bool TestPurchasesSucceed { get; set; }

        static readonly List<InAppBillingPurchase> owned = new List<InAppBillingPurchase>();

        /// <summary>
        /// The body is empty here, so activity results are dropped; the real plug-in's Android
        /// build passes them on to finish a pending store purchase.
        /// </summary>
        public static void HandleActivityResult(int requestCode, Result resultCode, Android.Content.Intent data) { }

        public Task<bool> ConnectAsync(ItemType itemType) => Task.FromResult(Device.Connected);

        public Task DisconnectAsync() => Task.CompletedTask;

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            lock (owned)
                return Task.FromResult<IEnumerable<InAppBillingPurchase>>(owned.ToList());
        }

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload)
        {
            if (!TestPurchasesSucceed)
            {
                Device.Print("store: purchase of " + productId + " not paid");
                return Task.FromResult<InAppBillingPurchase>(null);
            }
            var purchase = new InAppBillingPurchase { Id = Guid.NewGuid().ToString("N"), ProductId = productId, PurchaseToken = Guid.NewGuid().ToString("N"), State = PurchaseState.Purchased };
            lock (owned)
                owned.Add(purchase);
            Device.Print("store: " + productId + " purchased");
            return Task.FromResult(purchase);
        }

        public Task<InAppBillingPurchase> ConsumePurchaseAsync(string productId, string purchaseToken)
        {
            lock (owned)
            {
                var purchase = owned.FirstOrDefault(p => p.ProductId == productId && p.PurchaseToken == purchaseToken);
                owned.Remove(purchase);
                return Task.FromResult(purchase);
            }
        }
    }
}

namespace ZXing.Mobile
{
    /// <summary>The camera scanner: Scan waits until the console's "scan FILE" gives an image with a barcode, or "back".</summary>
    public class MobileBarcodeScanner
    {
        internal static TaskCompletionSource<ZXing.Result> Pending;

        /// <summary>
        /// Initialize keeps nothing in this stub, while the real scanner stores the application's
        /// context, which it later needs to open the camera.
        /// </summary>
        public static void Initialize(Application app) { }

        public Task<ZXing.Result> Scan()
        {
            var scan = new TaskCompletionSource<ZXing.Result>();
            Pending = scan;
            Device.Print("camera: scanning (scan FILE, or back to cancel)");
            return scan.Task;
        }

        /// <summary>Decodes the image file; false when it has no barcode (the camera keeps scanning).</summary>
        internal static bool Decode(string file)
        {
            ZXing.Result result;
            try
            {
                using (var bitmap = new System.Drawing.Bitmap(file))
                    result = new ZXing.BarcodeReader().Decode(bitmap);
            }
            catch (ArgumentException)
            {
                result = null;
            }
            if (result == null)
                return false;
            var pending = Pending;
            Pending = null;
            Device.Print("camera: read " + result.BarcodeFormat + " \"" + result.Text + "\"");
            pending?.SetResult(result);
            return true;
        }
    }
}
