using System.Linq;
using System.Threading;
using App3;
using Xunit;
using Level = App3.ItineraryMaker.DIFFICULTY_LEVEL;

namespace Tests
{
    /// <summary>
    /// Issue 8, on the map of Arabba (the bundled map the app opens with): track graph, fly on a track, points of
    /// interest, itineraries, weather.
    /// </summary>
    public class OnTheMapTests
    {
        static OnTheMapTests()
        {
            TheApp.Start();
            for (int i = 0; i < 600 && Map.ActualMap == null; i++)
                Thread.Sleep(100);
        }

        static Path FirstFrom(string junction) => Map.ActualMap == null ? throw new System.Exception(string.Join("\n", Stubs.DeviceConsole.Lines)) : Map.ActualMap.GetRaccs().First(r => r.Name == junction).StartingPaths[0];

        static string[] Names(System.Collections.Generic.List<Path> paths) => paths?.Select(p => p.GetNameComplete()).ToArray();

        [Fact]
        public void ItineraryByDifficulty()
        {
            var top = FirstFrom("Porta Vescovo");
            var village = FirstFrom("Arabba");
            Assert.Equal(new[] { "2 Arabba Sud", "3 Pradat" }, Names(ItineraryMaker.Instance.GetItinerary(top, village, Level.EASY)));
            Assert.Equal(new[] { "1 Fodom" }, Names(ItineraryMaker.Instance.GetItinerary(top, village, Level.HARD)));
            Assert.Equal(new[] { "Porta Vescovo-Funivia" }, Names(ItineraryMaker.Instance.GetItinerary(village, top, Level.RELAX)));
            // RELAX takes the route with most lifts: going down from Porta Vescovo none has one.
            Assert.Null(ItineraryMaker.Instance.GetItinerary(top, village, Level.RELAX));
        }
    }
}
