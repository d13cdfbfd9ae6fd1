/*
 * Drives the running app through its map screen and checks what the GL map shows by reading the
 * map controller's private fields through reflection. The static constructor starts the app once
 * and waits for the map to load. Each test opens the map, which fills the two instance fields, so
 * OpenMap must come before any call to Of, State, Camera or TapOnMap. Tests act through console
 * commands and taps, poll with Until or AtRest until the app reaches the expected state, and
 * mostly end with Exit, which leaves for the main screen. The last test calls the itinerary maker
 * directly, without any screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using App3;
using App3.Domain.GLExtension;
using App3.Domain.Views;
using App3.Droid;
using App3.Droid.GLViews;
using GLRendering.GLComponents;
using Stubs;
using Xunit;
using Level = App3.ItineraryMaker.DIFFICULTY_LEVEL;

namespace Tests
{
    /// <summary>
    /// Issue 8, on the map of Arabba (the bundled map the app opens with): track graph, fly on a track, points of
    /// interest, itineraries, weather. What the GL view shows is read from the controller's objects.
    /// </summary>
    [AtTheMenu]
    public class OnTheMapTests
    {
        /// <summary>
        /// Set by OpenMap from the current activity and null until then, so every helper that reads
        /// controller fields needs the map opened first.
        /// </summary>
        GLMapController map;
        MapMultirenderSurfaceView view;

        /// <summary>
        /// Runs once for the class, before any test. The wait is bounded at 60000 ms and its result
        /// is not checked, so a map that never loads shows up later as test failures.
        /// </summary>
        static OnTheMapTests()
        {
            TheApp.Start();
            Until(() => Map.ActualMap != null, 60000);
        }

        /// <summary>
        /// Walks from the object's own type up through its base types until one declares a field of
        /// that name, public or not, and returns that field's value. The loop has no exit other
        /// than a match.
        /// </summary>
        static object Get(object o, string name)
        {
            for (var t = o.GetType(); ; t = t.BaseType)
                if (t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance) is FieldInfo f)
                    return f.GetValue(o);
        }

        /// <summary>
        /// Reads a field of the map controller and casts it to the type the caller asks for. The
        /// cast throws if the field holds another type.
        /// </summary>
        T Of<T>(string name) => (T)Get(map, name);

        /// <summary>
        /// The controller's graphic state as its name, which the tests compare to strings such as
        /// "GRAPHPATH", "FLY_MODE" or "NONE".
        /// </summary>
        string State => Of<object>("actualgraphicState").ToString();

        /// <summary>
        /// Checks the condition, then sleeps 100 ms between checks. It returns true as soon as a
        /// check holds, and false at the first failed check after the deadline. An exception thrown
        /// by the condition propagates to the test.
        /// </summary>
        static bool Until(Func<bool> done, int ms = 8000)
        {
            for (var end = DateTime.Now.AddMilliseconds(ms); !done(); Thread.Sleep(100))
                if (DateTime.Now > end)
                    return false;
            return true;
        }

        /// <summary>Until what is seen (a position) stays the same from one look to the next, 0.1 s later.</summary>
        static bool AtRest(Func<object> seen)
        {
            // Equals takes the previous value before the assignment stores the new one, so each
            // look compares two consecutive readings. For example, readings A, B, B succeed at the
            // third look. The first look compares against null.
            object last = null;
            return Until(() => Equals(last, last = seen()));
        }

        object Camera()
        {
            var c = view._CameraView;
            // Value tuples compare element by element, so AtRest(Camera) waits until none of the
            // three translations, three rotations or the field-of-view ratio changes between
            // looks.
            return (c.TranslationView.X, c.TranslationView.Y, c.TranslationView.Z, c.RotationView.X, c.RotationView.Y, c.RotationView.Z, Of<float>("_ratiofieldofview"));
        }

        static void Tap(GLBase button) => TheApp.Tap(button);

        void OpenMap()
        {
            TheApp.OpenMap();
            // Read again at each opening, from the activity that is current once the map is shown.
            map = (GLMapController)Get(DeviceConsole.CurrentActivity, "mapController");
            view = (MapMultirenderSurfaceView)Get(DeviceConsole.CurrentActivity, "mGLView");
        }

        /// <summary>
        /// mapPoint is a fraction of the map, 0..1 across and down. It is placed inside the map
        /// surface's destination rectangle at height 0 and projected to coordinates in -1..1. The
        /// code then maps x to 0..width and flips y, because projected y grows upward. For example,
        /// a projected (0, 0) taps the middle of the screen. Invariant formatting keeps a decimal
        /// point in the tap command whatever the culture.
        /// </summary>
        void TapOnMap(System.Drawing.PointF mapPoint)
        {
            var d = Of<GL3DSurfaceShadowsEx>("gls").DestinationMap;
            var p = view.GetScreenCoordinatesFrom3DPosition(App3.Domain.ProjectUtility.OTK.CreateVector4(d.Left + mapPoint.X * d.Width, d.Top + mapPoint.Y * d.Height, 0, 1), Of<GLBase>("gls"));
            TheApp.Do(FormattableString.Invariant($"tap {(p.X + 1) / 2 * Device.ScreenWidth} {(1 - p.Y) / 2 * Device.ScreenHeight}"));
        }

        void Menu(string item)
        {
            // Single throws unless exactly one menu item's text starts with the given words.
            var menu = Of<GLMenu>("glMenu");
            MapScreenTests.OpenMenu(menu);
            Tap(((GLMenuItem[])Get(menu, "listMenu")).Single(m => m.text.StartsWith(item)).GlBackground);
        }

        void Exit()
        {
            // Presses back until the exit prompt appears in the console output, waiting 300 ms
            // between presses, with no limit on the number of tries. "dialog 1" then answers the
            // prompt.
            while (!TheApp.Do("back").Any(l => l.Contains("Do you want to exit")))
                TheApp.Do("wait 300");
            TheApp.Do("dialog 1");
            Assert.True(Until(() => TheApp.Screen == nameof(GLMainActivity)));
        }

        [Fact]
        public void TrackGraphShowsThePickedTrackAndClosesOnATouchOutside()
        {
            App3.Domain.ProjectUtility.SetConfigInt("NGraph", 1);  // the graph's hint is shown on its first three showings
            OpenMap();
            Menu("Track Graph");
            Assert.True(Until(() => TheApp.Screen == "SelectPathActivity"));
            TheApp.Do("item 1");
            // Expects row 1 of the selection list to be the map's path at index 1. The Same check
            // below confirms it.
            var fodom = Map.ActualMap.GetPaths()[1];
            Assert.True(Until(() => State == "GRAPHPATH"));
            Assert.Same(fodom, Of<Path>("_selectedPath"));

            // The graph's values: 100 altitudes from the track's start to its end, the axis a quarter above the
            // range; slopes in 0..100 %; the distance axis from 0 to the track's length.
            var graphs = (List<ValuesPacket>)Get(Of<GLGraph>("glgraph"), "Graphs");
            var alt = graphs[0]._ListVvalues;
            double[] heights = fodom.getPathAltitudes();
            Assert.Equal(100, alt.Count);
            Assert.Equal(heights.First(), alt.First(), 3);
            Assert.Equal(heights.Last(), alt.Last(), 3);
            // The axis top is the maximum plus a quarter of the range. For example, altitudes from
            // 1600 to 2400 give 2400 + 800 / 4 = 2600.
            Assert.Equal(alt.Max() + (alt.Max() - alt.Min()) / 4, graphs[0].MaxValue, 3);
            Assert.All(graphs[1]._ListVvalues, s => Assert.InRange(s, 0, 100));
            Assert.Equal(0, graphs[0]._ListHvalues.First());
            Assert.Equal(fodom.GetLenghtInMeters(), graphs[0]._ListHvalues.Last(), 1);

            // The hint is expected because NGraph was set to 1 at the start of the test.
            Assert.True(Until(() => DeviceConsole.Lines.Any(l => l.Contains("You can zoom and pan the graph"))));
            TheApp.Do("dialog 1");
            // Waits for the graph to stop moving, so the tap below lands where the test expects.
            Assert.True(AtRest(() => Of<GLBase>("glgraph").Outsidedestination));
            // This point is expected to fall outside the graph, and a touch there leaves
            // GRAPHPATH.
            TheApp.Do("tap 240 100");
            Assert.True(Until(() => State != "GRAPHPATH"));
            Exit();
        }

        [Fact]
        public void FlyOnTrackPlaysTheMarkerAlongItAndExitsToTheMap()
        {
            OpenMap();
            Menu("Fly on Track");
            Assert.True(Until(() => TheApp.Screen == "SelectPathActivity"));
            TheApp.Do("item 1");
            Assert.True(Until(() => State == "FLY_MODE"));
            var player = Of<GLSliderPlayerEx>("glsliderplayer");
            var marker = Of<GLBase>("glmarkerpositionflymode");
            // The marker's place before play, compared after the player has passed 30 % progress.
            var start = marker.Destination;
            Tap((GLBase)Get(player, "playbutton"));
            Assert.True(Until(() => player.Progress > 0.3));
            Assert.NotEqual(start, marker.Destination);
            Assert.Matches("^Altitude: [0-9]+ m$", ((GLText2D)Get(player, "altitudeText")).Text);
            Assert.Matches("^Slope: [0-9]+ %$", ((GLText2D)Get(player, "slopeText")).Text);
            // A second tap on the same button is expected to bring the progress back near the
            // start.
            Tap((GLBase)Get(player, "playbutton"));
            Assert.True(Until(() => player.Progress < 0.05));
            Tap(Of<GLBase>("glbuttonexituserPath"));
            Assert.True(Until(() => State == "NONE"));
            Exit();
        }

        [Fact]
        public void PointsOfInterestNearTheMapShowOnItAndOneOpensItsPageAndIsShownFromThere()
        {
            OpenMap();
            // The buttons of the path selected as the map opens shown, then gone 9 s later: taps on the map reach it.
            var pathButtons = (List<GLBase>)TheApp.Field(Of<GLPathButtons>("GLPathButtons"), "childs");
            Assert.True(Until(() => pathButtons.All(b => b.Visible)));
            Assert.True(Until(() => pathButtons.All(b => !b.Visible), 15000));
            // Console length before the menu opens, so the search below only sees lines printed
            // afterwards.
            int from = DeviceConsole.Lines.Count;
            Menu("Points of");
            Assert.True(Until(() => TheApp.Screen == "PoiListActivity"));
            // The restaurants' tab listed first, as it opens; then the hotels'.
            Assert.True(Until(() => DeviceConsole.Lines.Skip(from).Any(l => l.Contains("Baita Burz"))));
            var hotels = TheApp.Do("tab 1");
            // Takes the rows that start with "  [", keeps the part before '|', and drops the first
            // six characters. For example, "  [0] Name | x" gives "Name". The names are sorted so
            // the assertion does not depend on list order.
            Assert.Equal(new[] { "Garni Boè", "Hotel Mesdì" }, hotels.Where(l => l.StartsWith("  [")).Select(l => l.Split('|')[0].Substring(6).Trim()).OrderBy(n => n));
            TheApp.Do("menu createpoi");
            Assert.True(Until(() => State == "POI_VIEW"));

            // The places the screen kept in the settings are what the map reads back and labels.
            var mapView = (App3.Domain.Views.interfaces.IMapView)DeviceConsole.CurrentActivity;
            var burz = mapView.PlacesRootObjectRestaurants.results.Single(r => r.name == "Baita Burz");
            Assert.Equal(3, mapView.PlacesRootObjectRestaurants.results.Count);
            Assert.Equal(new[] { "Garni Boè", "Hotel Mesdì" }, mapView.PlacesRootObjectHotels.results.Select(r => r.name).OrderBy(n => n));
            Assert.Equal(10, Of<List<IGLBase>>("_listGLPOIS").Count);

            // The camera must be still before TapOnMap projects the point, or the tap could miss
            // the label.
            Assert.True(AtRest(Camera));
            var buttons = Of<GLPathButtons>("GLPathButtons");
            var placed = buttons.Destination;
            TapOnMap(burz.GetMediumScreenPoint());
            // Same, not just equal: the tap selected the very result object held by the activity.
            Assert.Same(burz, Of<App3.Models.Result>("_selectedPoi"));
            Assert.True(AtRest(Camera));
            // The place's buttons moved under its label, 0.9 s after the tap, by a frame.
            Assert.True(Until(() => buttons.Destination != placed));
            var camera = view._CameraView;
            // Where the camera stood before the detail page, so the final check sees the camera
            // move after ShowDetailOnMap.
            var at = camera.TranslationView;
            int shown = DeviceConsole.Lines.Count;
            Tap((GLBase)Get(buttons, "buttongraph"));
            Assert.True(Until(() => TheApp.Screen == "PlaceDetailActivity"));
            Assert.True(Until(() => DeviceConsole.Lines.Skip(shown).Any(l => l.Contains("Via Burz 3, Arabba"))));
            TheApp.Do("js ShowDetailOnMap");
            Assert.True(Until(() => TheApp.Screen == nameof(GLMapActivity)));
            Assert.True(Until(() => !camera.TranslationView.Equals(at)));
            Exit();
        }

        [Fact]
        public void CreateItineraryFromJunctionsAndLevelSaysWhenThereIsNoRouteAndShowsItsFlags()
        {
            OpenMap();
            Menu("Create Itinerary");
            Assert.True(Until(() => TheApp.Screen == "SelectItineraryActivity"));
            TheApp.Do("item 1");
            TheApp.Do("item 1");
            // The same junction picked as both start and end yields the no-itinerary message.
            Assert.Contains(TheApp.Do("item 0"), l => l.Contains("No itinerary from Porta Vescovo to Porta Vescovo"));
            TheApp.Do("dialog 1");
            TheApp.Do("item 1");
            TheApp.Do("item 0");
            TheApp.Do("item 1");
            Assert.True(Until(() => State == "ITINERARY_MAIN"));
            var viewer = Of<GLItineraryViewer>("glItineraryViewer");
            Assert.Equal(new[] { "2 Arabba Sud", "3 Pradat" }, Names(viewer.GetItinerary()));

            var buttons = ((List<GLBase>)Get(viewer, "childs")).Skip(4).ToArray(); // close, back to the screen, show on map
            Tap(buttons[2]);
            Assert.True(Until(() => State == "ITINERARY"));
            Assert.Equal(2, Of<List<GLFlag>>("itineraryflags").Count);
            Tap(Of<GLBase>("glbuttonexituserPath"));
            Assert.True(Until(() => State == "ITINERARY_MAIN"));
            Tap(buttons[0]);
            Assert.True(Until(() => State == "NONE"));
            Exit();
        }

        [Fact]
        public void WeatherOfTheMapShowsUnderTheMenu()
        {
            OpenMap();
            var weather = Of<GLWeatherInfo>("weatherinfo");
            string Text(string cell) => ((GLText2DWithImage)Get(weather, cell)).Text;
            // Only the temperature is waited for. The sunrise and sunset texts are read straight
            // after it, with no wait of their own.
            Assert.True(Until(() => Text("iconAndTemperature") == "-4 C°"));
            Assert.Equal("07:48 AM", Text("iconAndSunRise"));
            Assert.Equal("04:51 PM", Text("iconAndSunSet"));
            Assert.True(Until(() => view.ListGLBases.Contains(weather)));
            Exit();
        }

        /// <summary>
        /// The first path leaving the named junction. First throws if the map has no junction of
        /// that name.
        /// </summary>
        static Path FirstFrom(string junction) => Map.ActualMap.GetRaccs().First(r => r.Name == junction).StartingPaths[0];

        /// <summary>
        /// A null list gives null, which then fails the equality with the expected array.
        /// </summary>
        static string[] Names(List<Path> paths) => paths?.Select(p => p.GetNameComplete()).ToArray();

        [Fact]
        public void ItineraryByDifficulty()
        {
            var top = FirstFrom("Porta Vescovo");
            var village = FirstFrom("Arabba");
            Assert.Equal(new[] { "2 Arabba Sud", "3 Pradat" }, Names(ItineraryMaker.Instance.GetItinerary(top, village, Level.EASY)));
            Assert.Equal(new[] { "1 Fodom" }, Names(ItineraryMaker.Instance.GetItinerary(top, village, Level.HARD)));
            Assert.Equal(new[] { "Porta Vescovo-Funivia" }, Names(ItineraryMaker.Instance.GetItinerary(village, top, Level.RELAX)));
            // RELAX takes the route with most lifts: going down from Porta Vescovo none has one, so the first, shortest.
            Assert.Equal(new[] { "1 Fodom" }, Names(ItineraryMaker.Instance.GetItinerary(top, village, Level.RELAX)));
        }
    }
}
