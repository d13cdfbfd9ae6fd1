/*
 * Tests how the app chooses, buys and downloads maps by driving the running app through the device
 * console: taps, permission answers, GPS positions, QR scans and JavaScript calls on the shop's
 * web pages. Prints records the console's line count before each command, so that only lines
 * printed after it can match. Until polls every 50 ms for up to 15 s. Results are checked in the
 * map database, the map zip files on the device and the stored configuration. Most tests end back
 * on the menu with map 59 ("Arabba") as the actual map, because later tests start from there.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Map = App3.Map;
using App3.Domain;
using App3.Domain.Views;
using App3.Droid;
using App3.sqlite;
using GLRendering.GLComponents;
using Plugin.InAppBilling;
using Stubs;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Issue 6: choosing, buying and downloading a map, against the server stand-in.
    /// </summary>
    [AtTheMenu]
    public class MapDownloadTests
    {
        static MapDownloadTests()
        {
            TheApp.Start();
        }

        static GLMainController Menu => ((GLMainActivity)DeviceConsole.CurrentActivity)._MainController;

        static bool Until(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            // The condition is checked once more after the loop, so one met right at the timeout
            // still passes.
            while (!done() && clock.ElapsedMilliseconds < 15000)
                Thread.Sleep(50);
            return done();
        }

        /// <summary>Runs the command and waits until the device prints a line holding the text.</summary>
        static bool Prints(string command, string text)
        {
            int before = DeviceConsole.Lines.Count;
            TheApp.Do(command);
            return Until(() => DeviceConsole.Lines.Skip(before).Any(l => l.Contains(text)));
        }

        /// <summary>Back on the menu (the last screen shown), its map loaded (the spinner hidden), showing the map's name.</summary>
        static bool OnMenuWith(string map) => Until(() =>
        {
            var lines = DeviceConsole.Lines;
            // The menu counts only if the last screen header is GLMainActivity, the last spinner
            // line reports it hidden, and the menu shows the given name.
            return lines.Last(l => l.StartsWith("== ")).EndsWith("(GLMainActivity) ==") && lines.Last(l => l.StartsWith("spinner:")) == "spinner: hidden"
                && Menu.MapName == map;
        });

        /// <summary>
        /// A map counts as downloaded when its zip file exists at the device path.
        /// </summary>
        static bool MapZip(string name) => File.Exists(ProjectUtility.DeviceUtility.GetMapZipFile(name));

        /// <summary>"Select resort" on the menu, the location granted before.</summary>
        static void OpenShop()
        {
            // With location already granted, the tap goes straight to the shop page without asking
            // for permission.
            Device.Granted.Add("android.permission.ACCESS_FINE_LOCATION");
            Assert.True(OnMenuWith("Arabba"));
            Assert.True(Prints("tap 240 325", "page: " + TheApp.Server.Url + "/Map/ListMap"));
        }

        /// <summary>Map 59 back as the actual map, the way job 5 downloads one.</summary>
        static void BackToArabba()
        {
            TheApp.Do("start ShowMapsWebActivity");
            // Starting the maps page directly and calling its Download for map 59 makes Arabba the
            // actual map again.
            TheApp.Do("js Download 59");
            Assert.True(OnMenuWith("Arabba"));
        }

        [Fact]
        public void FirstStartStoresTheCatalogueOpensArabbaAndFlipsTheFreeMapButton()
        {
            Assert.True(OnMenuWith("Arabba"));
            // The catalogue stored on first start has 3 maps; map 61 is shown as "Sonnberg".
            Assert.Equal(3, DBMapWrapper.Instance.GetNRecords());
            Assert.Equal("Sonnberg", DBMapWrapper.Instance.GetMapNameToDislpayFromID(61));
            Assert.True(MapZip("Arabba"));
            Assert.Equal(59, Map.ActualMap.IdMap);
            var button = (GL2DButton)typeof(GLMainController).GetField("glFreeMapButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Menu);
            Assert.True(button.Visible);
            // The free map button flips: its X scale goes negative and then back to positive.
            Assert.True(Until(() => button.Scale.X < 0));
            Assert.True(Until(() => button.Scale.X > 0));
        }

        [Fact]
        public void SelectResortAsksTheLocationThenTheShopRefusesWhatIsNeitherFreeNorPaid()
        {
            // Location permission is removed so that the tap has to ask for it. The gps command
            // sets the position used in the list's query.
            Device.Granted.Remove("android.permission.ACCESS_FINE_LOCATION");
            Assert.True(OnMenuWith("Arabba"));
            TheApp.Do("gps 47.45 12.40");
            Assert.True(Prints("tap 240 325", "dialog: Info - 3DSkitracks need your position"));
            Assert.True(Prints("dialog 1", "permission asked: android.permission.ACCESS_FINE_LOCATION"));
            // The shop URL carries the position with a comma as the decimal separator, so 12.40
            // appears as 12,4.
            Assert.True(Prints("permission grant", "/Map/ListMap?IndexCountry=4,6&IndexApp=4&lng=12,4&lat=47,45 (200)"));

            Assert.True(Prints("js SetMapID 61", "js> BuyMapController.Credits=0;BuyMapController.MapBought=false;"));
            // The zip is deleted first; after DownloadMap and half a second of waiting, it must
            // still be missing, so a map with no credit and no purchase is not downloaded.
            File.Delete(ProjectUtility.DeviceUtility.GetMapZipFile("Sonnberg"));
            TheApp.Do("js DownloadMap");
            Thread.Sleep(500);
            Assert.False(MapZip("Sonnberg"));
            foreach (var buy in new[] { "Buy1Map", "Buy3Map", "BuyAllMap", "BuyPartyMap" })
            {
                // Each of the four purchase options ends in the same error dialog, and the credits
                // stay at 0.
                Assert.True(Prints("js " + buy, "dialog: Error - Sorry, we are unable to process your request"));
                TheApp.Do("dialog 1");
            }
            Assert.Equal(0, ProjectUtility.GetCredits());
            TheApp.Do("back");
            Assert.True(OnMenuWith("Arabba"));
        }

        [Fact]
        public void TheFreeMapButtonDownloadsTheFreeMapWithoutCharge()
        {
            Assert.True(OnMenuWith("Arabba"));
            // y 553 is where the free map button is; the spinner names the map being fetched.
            Assert.True(Prints("tap 240 553", "spinner:  Hochalm"));
            Assert.True(OnMenuWith("Hochalm"));
            Assert.True(MapZip("Hochalm"));
            Assert.Equal(60, ProjectUtility.GetConfigActualMap());
            // The free map becomes the actual map (60) without being recorded as bought.
            Assert.False(ProjectUtility.GetMapIsBought(60));
            BackToArabba();
        }

        /// <summary>
        /// An image file of a QR code holding the text, for the console's scan.
        /// </summary>
        static string QrCode(string text)
        {
            var code = Path.Combine(Path.GetTempPath(), "room-" + Guid.NewGuid().ToString("N") + ".png");
            // The QR code image is written as a 200x200 PNG, which the console's scan command
            // reads.
            new ZXing.BarcodeWriter { Format = ZXing.BarcodeFormat.QR_CODE, Options = { Width = 200, Height = 200 } }
                .Write(text).Save(code);
            return code;
        }

        [Fact]
        public void AScannedRoomCodeIsRefusedWithoutLogin()
        {
            // The code has a room's fields (PurchaseID, MapID, RoomID); camera permission is
            // removed so that the scan first asks for it.
            var code = QrCode("{\"PurchaseID\":\"p1\",\"MapID\":61,\"RoomID\":\"r1\"}");
            Device.Granted.Remove("android.permission.CAMERA");
            OpenShop();
            Assert.True(Prints("js UseQRCode", "permission asked: android.permission.CAMERA"));
            Assert.True(Prints("permission grant", "camera: scanning"));
            Assert.True(Prints("scan " + code, "dialog: Error - You need to login before using qr code!"));
            Assert.False(ProjectUtility.GetMapIsBought(61));
            TheApp.Do("dialog 1");
            TheApp.Do("back");
            Assert.True(OnMenuWith("Arabba"));
        }

        [Fact]
        public void AScannedCodeThatIsNoRoomIsRefused()
        {
            // Text that is not a room code; the camera is already granted, so scanning starts at
            // once.
            var code = QrCode("Arabba ski pass");
            Device.Granted.Add("android.permission.CAMERA");
            OpenShop();
            Assert.True(Prints("js UseQRCode", "camera: scanning"));
            Assert.True(Prints("scan " + code, "dialog: Error - This qr code is not a room code!"));
            TheApp.Do("dialog 1");
            TheApp.Do("back");
            Assert.True(OnMenuWith("Arabba"));
        }

        [Fact]
        public void AFileZippedByTheAppUnzipsIntoTheFolderNamed()
        {
            var folder = Path.Combine(Path.GetTempPath(), "unzip-" + Guid.NewGuid().ToString("N"));
            var file = folder + ".db";
            Directory.CreateDirectory(folder);
            File.WriteAllText(file, "paths");
            // Zip and UnZip are static methods of an internal type, reached by reflection.
            var utility = typeof(MainApplication).Assembly.GetType("App3.DroidUtilityStatic");
            utility.GetMethod("Zip").Invoke(null, new object[] { file, file + ".zip", 4096 });
            utility.GetMethod("UnZip").Invoke(null, new object[] { file + ".zip", folder, 4096 });
            // The zipped file lies beside the folder, not inside it, so finding it in the folder
            // after unzipping shows that UnZip extracts into the folder it is given.
            Assert.Equal("paths", File.ReadAllText(Path.Combine(folder, Path.GetFileName(file))));
        }

        [Fact]
        public void TheMapsPageDownloadsTheMapItsButtonNames()
        {
            Assert.True(OnMenuWith("Arabba"));
            Assert.True(Prints("start ShowMapsWebActivity", "page: " + TheApp.Server.Url + "/Map/ShowLiteDroid?idcountry=4 (200)"));
            Assert.True(Prints("js Download 61", "spinner:  Sonnberg"));
            Assert.True(OnMenuWith("Sonnberg"));
            Assert.True(MapZip("Sonnberg"));
            BackToArabba();
        }

        [Fact]
        public void ACreditPaysForOneMapWhichThenStaysBought()
        {
            // Purchases succeed only while this flag is set; the finally resets it so other tests
            // see purchases fail.
            InAppBillingImplementation.TestPurchasesSucceed = true;
            try
            {
                OpenShop();
                TheApp.Do("js SetMapID 59");
                // Buying one map adds a credit but does not yet mark the map as bought.
                Assert.True(Prints("js Buy1Map", "Credits=1;BuyMapController.MapBought=false;"));
                TheApp.Do("js DownloadMap");
                Assert.True(OnMenuWith("Arabba"));
                // Downloading spends the credit and marks map 59 as bought.
                Assert.True(Until(() => ProjectUtility.GetCredits() == 0));
                Assert.True(ProjectUtility.GetMapIsBought(59));

                File.Delete(ProjectUtility.DeviceUtility.GetMapZipFile("Arabba"));
                OpenShop();
                // With its zip deleted, the bought map downloads again, and the credits stay at 0.
                Assert.True(Prints("js SetMapID 59", "Credits=0;BuyMapController.MapBought=true;"));
                TheApp.Do("js DownloadMap");
                Assert.True(OnMenuWith("Arabba"));
                Assert.True(MapZip("Arabba"));
                Assert.Equal(0, ProjectUtility.GetCredits());
            }
            finally
            {
                InAppBillingImplementation.TestPurchasesSucceed = false;
            }
        }
    }
}
