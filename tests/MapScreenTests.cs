/*
 * Tests the 3D map screen by opening it from the menu through TheApp, then reading the
 * GLMapController and surface view out of the current activity by reflection. Get and Of read
 * private fields, Pixels turns -1..1 screen coordinates into touch pixels, and OnScreen projects a
 * point of the map through the view's camera. Taps, drags, pinches, rotations, GPS positions and
 * phone turns go through the device console. Each test ends in Exit, which leaves the map for the
 * menu, so the next test starts from the menu. Until polls every 100 ms, 8 s by default; TapUntil
 * and OpenMenu tap up to three times.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using App3;
using App3.Domain;
using App3.Domain.Views;
using App3.Droid;
using App3.Droid.GLViews;
using GLRendering.GLComponents;
using Stubs;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The 3D map screen (GLMapActivity and its GLMapController) on the bundled map, opened from the menu;
    /// what is on screen is read from the renderer's objects.
    /// </summary>
    [AtTheMenu]
    public class MapScreenTests
    {
        /// <summary>
        /// Set by OpenMap; xUnit makes a new instance for each test.
        /// </summary>
        GLMapController map;

        MapMultirenderSurfaceView view;

        static object Get(object o, string name) =>
            o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);

        /// <summary>
        /// Reads a private field of the map controller, cast to T.
        /// </summary>
        T Of<T>(string name) => (T)Get(map, name);

        static bool Until(Func<bool> done, int ms = 8000)
        {
            // The condition is checked before the deadline, so false is returned only once time
            // has run out with the condition still unmet.
            for (var end = DateTime.Now.AddMilliseconds(ms); !done(); Thread.Sleep(100))
                if (DateTime.Now > end)
                    return false;
            return true;
        }

        IReadOnlyList<string> OpenMap(bool grant = false, int runsWithHelp = 0)
        {
            // Returns the console lines printed while the map opened, so tests can look for a
            // dialog's text.
            var said = TheApp.OpenMap(grant, runsWithHelp);
            map = (GLMapController)Get(DeviceConsole.CurrentActivity, "mapController");
            view = (MapMultirenderSurfaceView)Get(DeviceConsole.CurrentActivity, "mGLView");
            return said;
        }

        void Exit()
        {
            // Back is pressed again, with a 300 ms wait, until the exit question appears; dialog 1
            // then confirms leaving.
            while (!TheApp.Do("back").Any(l => l.Contains("Do you want to exit")))
                TheApp.Do("wait 300");
            TheApp.Do("dialog 1");
            Assert.Equal(nameof(GLMainActivity), TheApp.Screen);
        }

        /// <summary>
        /// x -1 maps to pixel 0 and x 1 to ScreenWidth; y is flipped, so y 1 is the top row and y
        /// -1 is ScreenHeight.
        /// </summary>
        static PointF Pixels(float x, float y) => new PointF((x + 1) / 2 * Device.ScreenWidth, (1 - y) / 2 * Device.ScreenHeight);

        /// <summary>
        /// Invariant formatting keeps a dot as the decimal separator whatever the culture is, so
        /// the console can read the numbers.
        /// </summary>
        static void Tap(PointF p) => TheApp.Do(FormattableString.Invariant($"tap {p.X} {p.Y}"));

        static void Tap(GLBase button)
        {
            var r = button.Outsidedestination;
            // Taps the centre of the button's outside destination.
            Tap(Pixels(r.X + r.Width / 2, r.Y + r.Height / 2));
        }

        /// <summary>Where a point of the map (0..1) shows on the screen.</summary>
        PointF OnScreen(PointF mapPoint)
        {
            var gls = Of<GLBase>("gls");
            var d = ((GL3DSurfaceShadowsEx)gls).DestinationMap;
            // The map point (0..1) is scaled into DestinationMap at height 0 with w 1 and then
            // projected to screen coordinates.
            var p = view.GetScreenCoordinatesFrom3DPosition(ProjectUtility.OTK.CreateVector4(d.Left + mapPoint.X * d.Width, d.Top + mapPoint.Y * d.Height, 0, 1), gls);
            return Pixels(p.X, p.Y);
        }

        [Fact]
        public void ToTheMapShowsTerrainPathsLabelsAndControlsAndStepsThroughTheGestureHelp()
        {
            TheApp.Start();
            OpenMap(runsWithHelp: 3);
            var shown = view.ListGLBases.Where(g => g.Visible).ToList();
            Assert.Contains(shown, g => g is GL3DSurfaceShadowsEx);
            // Only paths with a GLPath are drawn as lifts.
            var lifts = Map.ActualMap.GetPaths().Count(p => p.GLPath != null);
            Assert.True(lifts > 0);
            Assert.Equal(lifts, shown.Count(g => g is GLPath));
            Assert.True(shown.Count(g => g is GLCube) >= 2 * lifts);         // moving cabins
            Assert.Contains(shown, g => g.Type_generic == 3);                      // labels
            Assert.Contains(shown, g => g.Type_generic == 4);                      // max-altitude flag
            Assert.Contains(view.ListGLBases, g => g is GLConi);                   // trees
            foreach (var control in new[] { "gbRotateTranlate", "gbViewMode2", "Compass" })
                Assert.True(Of<GLBase>(control).Visible, control);
            Assert.Contains(shown, g => g == Of<GLMenu>("glMenu"));
            // The top panel's text must contain the full name of the selected path.
            Assert.Contains(Of<App3.Path>("_selectedPath").GetNameComplete(), ((GLText2D)Get(Of<object>("GLSelectedPathInfo"), "iconAndPath")).Text);   // top panel

            var help = Of<GL2DButton>("gbGestureInstruction");
            Assert.True(help.Visible, "gesture help");
            for (int step = 1; step <= 3; step++)
            {
                Tap(help);
                // Each tap moves the help one image on, so after tap n the index is n+1; after
                // three taps the help is removed.
                Assert.Equal(step + 1, Of<int>("indexbatgest"));
            }
            Assert.True(Until(() => !view.ListGLBases.Contains(help)), "help removed");
            var shot = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".png");
            // The console confirms the shot's path, and the file must not be empty.
            Assert.Contains("shot: " + shot, TheApp.Do("shot " + shot));
            Assert.True(new FileInfo(shot).Length > 0);
            Exit();
        }

        [Fact]
        public void TapSelectsThePathWhoseMiddleIsNearestAndShowsItInTheTopPanel()
        {
            OpenMap();
            // The last path other than the current selection is chosen, so the tap has to change
            // the selection.
            var path = Map.ActualMap.GetPaths().Last(p => p != Of<App3.Path>("_selectedPath"));
            Tap(OnScreen(path.GetMediumScreenPoint()));

            Assert.Same(path, Of<App3.Path>("_selectedPath"));
            Assert.True(path.GLTag.Visible);
            Assert.Contains(path.GetNameComplete(), ((GLText2D)Get(Of<object>("GLSelectedPathInfo"), "iconAndPath")).Text);
            // Its buttons fade in under the label (0.9 s after the tap); the graph's opens the track's graph.
            var buttons = ((List<GLBase>)TheApp.Field(Of<App3.Domain.GLExtension.GLPathButtons>("GLPathButtons"), "childs")).ToArray();
            // Polled until every button is visible and fully opaque, since the fade-in takes time.
            Assert.True(Until(() => buttons.All(b => b.Visible && b.Alpha == 1)));
            Tap(buttons[0]);
            // The first button switches the controller to the track's graph, and the selection
            // must stay the same.
            Assert.True(Until(() => Of<object>("actualgraphicState").ToString() == "GRAPHPATH"));
            Assert.Same(path, Of<App3.Path>("_selectedPath"));
            Exit();
        }

        [Fact]
        public void DragPansOrOrbitsByTheButtonPinchZoomsAboveTheTerrainRotateTurnsTheCompass()
        {
            OpenMap();
            var camera = view._CameraView;
            var before = camera.TranslationView.X;
            // In the default translation mode, a horizontal drag of 140 pixels pans the camera
            // along X.
            TheApp.Do("drag 240 500 100 500");
            Assert.NotEqual(before, camera.TranslationView.X);

            Assert.True(TapUntil(Of<GLBase>("gbRotateTranlate"), () => view.actualPanMode == PanMode.ROTATION));
            var tilt = camera.RotationView.X;
            // In rotation mode a vertical drag changes the tilt; the mode is then switched back to
            // translation.
            TheApp.Do("drag 240 300 240 500");
            Assert.NotEqual(tilt, camera.RotationView.X);
            Assert.True(TapUntil(Of<GLBase>("gbRotateTranlate"), () => view.actualPanMode == PanMode.TRANSLATION));

            var ratio = Of<float>("_ratiofieldofview");
            TheApp.Do("pinch 240 400 100 400");
            // A pinch lowers the field-of-view ratio, which zooms in.
            Assert.True(Until(() => Of<float>("_ratiofieldofview") < ratio));
            for (int i = 0; i < 4; i++)
                TheApp.Do("pinch 240 400 100 600");
            var eye = camera.EyeTranslated;
            // After four more pinches, the camera's eye must still be above the terrain's minimum
            // height beneath it.
            Assert.True(eye.Z > map.GetMinimum(new PointF(eye.X, eye.Y)));

            TheApp.Do("rotate 240 400 45");
            Assert.NotEqual(0f, view.AngleZ);
            // The compass keeps the last angle as the view's Z angle modulo 360.
            Assert.Equal(view.AngleZ % 360, Of<float>("lastangle"), 3);
            Exit();
        }

        /// <summary>Tapped again if the tap was lost, as the menu's (cause not found yet).</summary>
        static bool TapUntil(GLBase button, Func<bool> done)
        {
            // Up to three taps, each given 3 s to show its effect.
            for (int i = 0; i < 3; i++)
            {
                Tap(button);
                if (Until(done, 3000))
                    return true;
            }
            return false;
        }

        /// <summary>The main button once the menu has ended hiding, then its items once they have grown.</summary>
        internal static void OpenMenu(GLMenu menu)
        {
            // Tapped again if the menu does not open: once in 8 runs a tap was lost (cause not found yet).
            for (int i = 0; i < 3 && !(bool)Get(menu, "bshown"); i++)
                if (Until(() => !((GLAnimationBase)Get(menu, "animHide")).Working))
                    Tap((GLBase)menu.MainButton);
            // The items can be tapped only after the show animation has finished.
            Assert.True(Until(() => (bool)Get(menu, "bshown") && !((GLAnimationBase)Get(menu, "animShow")).Working));
        }

        [Fact]
        public void ViewModeCyclesSatelliteSnowAltitudeSlopeAndIsKeptTagsAndShadowFromTheMenu()
        {
            TheApp.Start();
            // The stored view mode is reset to 0 so that the cycle starts from DEFAULT.
            ProjectUtility.SetConfigInt("viewmode", 0);
            OpenMap();
            var gls = Of<GL3DSurfaceShadowsEx>("gls");
            var modes = new List<string>();
            var button = Of<GLBase>("gbViewMode2");
            for (int i = 0; i < 4; i++)
            {
                // Each flip's tap once the one before has ended: the button ignores taps while it turns.
                Assert.True(Until(() => typeof(GLBase).GetField("TouchClick", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(button) != null));
                Tap(button);
                // Waits for a mode other than the last one seen; for the first tap, the last one
                // is "DEFAULT".
                Assert.True(Until(() => Of<object>("ActualViewMode").ToString() != (modes.LastOrDefault() ?? "DEFAULT")));
                modes.Add(Of<object>("ActualViewMode").ToString());
                // Each mode is stored in the configuration as its integer value.
                Assert.Equal((int)Of<object>("ActualViewMode"), ProjectUtility.GetConfigInt("viewmode"));
                // Trees show only in SNOW, and the colour slider only in the two palette modes.
                Assert.Equal(modes.Last() == "SNOW", Of<GLConi>("glconi").Visible);
                Assert.Equal(modes.Last() == "PALETTE" || modes.Last() == "PALETTE_SLOPES", Of<GLBase>("colorslider").Visible);
            }
            Assert.Equal(new[] { "SNOW", "PALETTE", "PALETTE_SLOPES", "DEFAULT" }, modes);

            var menu = Of<GLMenu>("glMenu");
            var label = Of<App3.Path>("_selectedPath").GLTag;
            OpenMenu(menu);
            // The Tags item hides the selected path's label.
            Tap(((GLMenuItem[])Get(menu, "listMenu")).Single(m => m.text == "Tags").GlBackground);
            Assert.False(label.Visible);

            var shadow = gls.LightFollowingCamera;
            OpenMenu(menu);
            Tap(((GLMenuItem[])Get(menu, "listMenu")).Single(m => m.text == "Toggle Shadow").GlBackground);
            Assert.Equal(!shadow, gls.LightFollowingCamera);
            // Toggling the shadow flips the light setting and stores it under "ShadowEnabled",
            // read here with true as the default.
            Assert.Equal(!shadow, ProjectUtility.GetConfigBool("ShadowEnabled", true));
            Exit();
        }

        [Fact]
        public void MapNotBoughtRunsInDemoModeTheMarkerFollowsFixesAndLocateMeSaysWhenOutside()
        {
            // Granting location opens a map that is not bought in demo mode, which a dialog
            // announces.
            Assert.Contains(OpenMap(grant: true), l => l.Contains("This Map is a demo version"));
            var locations = MvvmCross.Mvx.IoCProvider.Resolve<App3.Domain.Intefaces.ILocationManager>();
            Assert.True(locations.IsMocking);

            locations.StartLocationUpdate();
            // Waits until the simulated positions have stopped: a finished task or a null one both
            // end the wait, since "?." gives null and null is not false.
            Assert.True(Until(() => ((System.Threading.Tasks.Task)Get(locations, "MockingTask"))?.IsCompleted != false), "simulation stopped");
            var fix = Map.ActualMap.GetLngLat(new PointF(0.5f, 0.3f));
            // The gps command takes latitude first, then longitude.
            TheApp.Do(FormattableString.Invariant($"gps {fix.Latitude} {fix.Longitude}"));
            var marker = Of<GLBase>("glLocation").Destination;
            var d = Of<GL3DSurfaceShadowsEx>("gls").DestinationMap;
            // The marker's centre must land at the same map point (0.5, 0.3) inside
            // DestinationMap, to 2 decimals.
            Assert.Equal(d.Left + 0.5f * d.Width, marker.X + marker.Width / 2, 2);
            Assert.Equal(d.Top + 0.3f * d.Height, marker.Y + marker.Height / 2, 2);

            var locateMe = (GLBase)Get(Of<object>("GLSelectedPathInfo"), "locateMe");
            var camera = view._CameraView.TranslationView;
            Tap(locateMe);
            // Locate me moves the camera to the current position.
            Assert.True(Until(() => !view._CameraView.TranslationView.Equals(camera)));

            // Latitude 10, longitude 10 lies outside the map, so locate me reports that instead of
            // moving.
            TheApp.Do("gps 10 10");
            Tap(locateMe);
            Assert.Contains(DeviceConsole.Lines, l => l.Contains("You are outside the map"));
            TheApp.Do("dialog 1");
            Exit();
        }

        [Fact]
        public void TurningThePhoneLaysTheWidgetsOutAgainForTheNewSizeAndTheyWork()
        {
            OpenMap();
            var menu = Of<GLMenu>("glMenu");
            TheApp.Do("turn");
            try
            {
                Assert.Equal(Orientation.LANDSCAPE_LEFT, view.OrientationIsPortait);
                var turned = Of<GLMenu>("glMenu");
                // Turning builds a new menu, laid out for the new size.
                Assert.NotSame(menu, turned);
                // Each menu item is a quarter of the 800-pixel width, 200 pixels.
                Assert.Equal(800 / 4f, ((GLMenuItem[])Get(turned, "listMenu"))[0].width, 0);
                var label = Of<App3.Path>("_selectedPath").GLTag;
                OpenMenu(turned);
                Tap(((GLMenuItem[])Get(turned, "listMenu")).Single(m => m.text == "Tags").GlBackground);
                Assert.False(label.Visible);
            }
            finally
            {
                // The phone is turned back even on failure, so the view ends in portrait.
                TheApp.Do("turn");
            }
            Assert.Equal(Orientation.PORTRAIT, view.OrientationIsPortait);
            Exit();
        }

        [Fact]
        public void TurningThePhoneMakesTheShadowMapAtTheNewSize()
        {
            OpenMap();
            TheApp.Do("turn");
            try
            {
                int width = 0;
                var read = new ManualResetEventSlim();
                // The action runs before the next draw, where the GL context is current. It saves
                // the bound texture, reads level 0 of the render texture's width and binds the
                // saved texture again so drawing is unchanged, then signals the test.
                view.ActionBeforeDrawing.Enqueue(() =>
                {
                    OpenTK.Graphics.ES20.GL.GetInteger(OpenTK.Graphics.ES20.GetPName.TextureBinding2D, out int bound);
                    OpenTK.Graphics.ES20.GL.BindTexture(OpenTK.Graphics.ES20.TextureTarget.Texture2D, ((int[])TheApp.Field(view, "renderTextureId"))[0]);
                    OpenTK.Graphics.OpenGL.GL.GetTexLevelParameter(OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, 0, OpenTK.Graphics.OpenGL.GetTextureParameter.TextureWidth, out width);
                    OpenTK.Graphics.ES20.GL.BindTexture(OpenTK.Graphics.ES20.TextureTarget.Texture2D, bound);
                    read.Set();
                });
                Assert.True(read.Wait(5000));
                // After the turn, the shadow map's texture must be as wide as the screen.
                Assert.Equal(Device.ScreenWidth, width);
            }
            finally
            {
                TheApp.Do("turn");
            }
            Exit();
        }

        [Fact]
        public void TheSurroundsEdgesTakeTheHeightsOfTheirOwnRowAndColumn()
        {
            OpenMap();
            var gls = Of<GL3DSurfaceShadowsEx>("gls");
            var d = gls.Destination;
            var heights = Map.MapBackground;
            // Heights are stored row by row: index Width-1 is the last column of the first row
            // (top right), and (Height-1)*Width is the first column of the last row (bottom left).
            Assert.Equal(heights.GetFloatValueFromIndex(heights.Width - 1), gls.GetElevFromPoint(d.Right, d.Top, out _, out _, out _, true));
            Assert.Equal(heights.GetFloatValueFromIndex((heights.Height - 1) * heights.Width), gls.GetElevFromPoint(d.Left, d.Bottom, out _, out _, out _, true));
            Exit();
        }

        [Fact]
        public void BackAsksBeforeLeavingNoStaysYesGoesToTheMenu()
        {
            OpenMap();
            Assert.Contains(TheApp.Do("back"), l => l.Contains("Exit - Do you want to exit from the map?"));
            // Dialog 2 refuses, so the map stays open; Exit then leaves with dialog 1.
            TheApp.Do("dialog 2");
            Assert.Equal(nameof(GLMapActivity), TheApp.Screen);
            Exit();
        }
    }
}
