/*
 * Tests the main menu as the running app shows it, by sending commands (tap, shot, net, js,
 * dialog) through TheApp's device console and reading its output and current screen. One test
 * waits for the menu's animations to finish, then checks a screenshot's pixels. The others tap a
 * button at x 120 and check the page, dialog or screen that follows. A test that turns off the
 * network or clears the actual map restores it in a finally block, because the app is shared by
 * all the tests.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The main menu (GLMainActivity) as the app starts it, used through the device console. The
    /// buttons' labels start at x 72: To the Map at y 265, Select resort 325, Account 385, Terms of use 445.
    /// </summary>
    [AtTheMenu]
    public class MainMenuTests
    {
        static MainMenuTests()
        {
            TheApp.Start();
        }

        /// <summary>
        /// The console's output lines are joined, so Assert.Contains can find a text in any one of
        /// them.
        /// </summary>
        static string Tap(int y) => string.Join("\n", TheApp.Do("tap 120 " + y));

        [Fact]
        public void TheMenuDrawsItsButtonsAndTheSelectedMap()
        {
            // A unique temporary file name, so runs never overwrite each other's screenshot.
            var file = Path.Combine(Path.GetTempPath(), "app3-menu-" + System.Guid.NewGuid() + ".png");
            // Once the buttons have faded in and the map's name has slid in.
            var menu = ((App3.Droid.GLMainActivity)Stubs.DeviceConsole.CurrentActivity)._MainController;
            // Private fields of the menu's controller are read by reflection.
            object Field(string name) => typeof(App3.Domain.Views.GLMainController).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(menu);
            // The screenshot waits until both animations have stopped, every button is fully
            // opaque and the map's name has slid into place at X 0.
            Assert.True(TheApp.Until(() => !((GLRendering.GLComponents.GLAnimationBase)Field("glAlpha")).Working && !((GLRendering.GLComponents.GLAnimationBase)Field("glTranslation")).Working
                && ((GLRendering.GLComponents.GLBase[])Field("vectbutton")).All(b => b.Alpha >= 1) && ((GLRendering.GLComponents.GLBase)Field("glSelectedMap")).Translation.X == 0));
            TheApp.Do("shot " + file);

            Assert.Equal("GLMainActivity", TheApp.Screen);
            using (var shot = new Bitmap(file))
            {
                // Looks for any pixel brighter than 0.9 in columns 75 to 174 of the given rows.
                bool White(int y0, int y1) => Enumerable.Range(y0, y1 - y0).Any(y => Enumerable.Range(75, 100).Any(x => shot.GetPixel(x, y).GetBrightness() > 0.9f));
                // The blue border of the first button, and white text in each button and the label.
                var border = shot.GetPixel(240, 245);
                // Blue has to be strong (over 150) and to exceed red by more than 50, so a grey or
                // white pixel fails.
                Assert.True(border.B > 150 && border.B > border.R + 50, "border " + border);
                // Each window starts 15 rows above a label's y and spans 30 rows; for example, 250
                // to 279 covers "To the Map" at 265. Row 650 is the bottom label.
                foreach (var y in new[] { 250, 310, 370, 430, 650 })
                    Assert.True(White(y, y + 30), "no text at y " + y);
            }
        }

        [Fact]
        public void TermsOfUseOpenTheServersPageAndAcceptCloses()
        {
            var shown = Tap(445);

            Assert.Equal("TermsOfUseWebActivity", TheApp.Screen);
            // The console logs each page load with its HTTP status.
            Assert.Contains(TheApp.Server.Url + "/Home/TermsOfuse (200)", shown);
            TheApp.Do("js Accept");
            Assert.Equal("GLMainActivity", TheApp.Screen);
        }

        [Fact]
        public void OfflineSelectResortAndAccountGiveTheConnectionError()
        {
            TheApp.Do("net off");
            try
            {
                foreach (var y in new[] { 325, 385 })
                {
                    Assert.Contains("dialog: Connection error", Tap(y));
                    // The error is dismissed before the next tap, and the menu must still be
                    // showing.
                    TheApp.Do("dialog 1");
                    Assert.Equal("GLMainActivity", TheApp.Screen);
                }
            }
            finally
            {
                // The network is restored even when an assertion fails, so later tests run online.
                TheApp.Do("net on");
            }
        }

        [Fact]
        public void ToTheMapWithoutAMapSaysNoMapSelected()
        {
            var map = App3.Map.ActualMap;
            App3.Map.ActualMap = null;
            try
            {
                Assert.Contains("dialog: No map selected", Tap(265));
                TheApp.Do("dialog 1");
                Assert.Equal("GLMainActivity", TheApp.Screen);
            }
            finally
            {
                // The map is put back even on failure, since the other tests expect it.
                App3.Map.ActualMap = map;
            }
        }
    }
}
