/*
 * Runs 003's settings store, map database, catalogue, bundled map, recorded runs, translations and
 * purchase counters against the state the app leaves after its main menu has started. Every test
 * reads or writes the same shared stores, so tests that add rows, counters, a culture or a current
 * map undo them in finally blocks. The figures the tests check come from the bundled Arabba map
 * (ID 59) and from the three-map catalogue the server answers with.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using App3;
using App3.Domain;
using App3.Domain.DB;
using App3.Domain.sqlite;
using App3.Serializable;
using App3.sqlite;
using App3.Statistics;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 003's data and services on the registrations the app's Application class makes, after the
    /// main menu has stored the server's catalogue and opened the bundled map.
    /// </summary>
    [AtTheMenu]
    public class DomainTests
    {
        static DomainTests()
        {
            TheApp.Start();
        }

        [Fact]
        public void SettingsAreSavedAndReadBackByType()
        {
            // The menu has already made the bundled map, ID 59, the current one.
            Assert.Equal(59, ProjectUtility.GetConfigActualMap());
            // Values of each type live side by side under one key. The second int write replaces
            // the first, so the int still reads 2 after a string and a bool are stored under "i5".
            ProjectUtility.SetConfigInt("i5", 1);
            ProjectUtility.SetConfigInt("i5", 2);
            ProjectUtility.SetConfigString("i5", "two");
            ProjectUtility.SetConfigBool("i5", true);

            Assert.Equal(2, ProjectUtility.GetConfigInt("i5"));
            Assert.Equal("two", ProjectUtility.GetConfigString("i5"));
            Assert.True(ProjectUtility.GetConfigBool("i5"));
            // One removal clears every type under the key. Int and string reads then give null,
            // and the bool read gives the default it is passed.
            ProjectUtility.RemoveConfig("i5");
            Assert.Null(ProjectUtility.GetConfigInt("i5"));
            Assert.Null(ProjectUtility.GetConfigString("i5"));
            Assert.True(ProjectUtility.GetConfigBool("i5", true));
        }

        [Fact]
        public void AMapImportWithAMalformedNumberFails()
        {
            try
            {
                // "n/a" in the NORD column cannot be parsed as a number, so the import throws
                // FormatException.
                Assert.Throws<FormatException>(() => DBMapWrapper.Instance.FillDatabaseFromText(new System.IO.StringReader("ID:Nome:NORD\n9007:Testalm:n/a")));
            }
            finally
            {
                // Runs even after the throw, so a row with ID 9007 that the import may have
                // written is not left for other tests.
                DBMapWrapper.Instance.DeleteWhere(" WHERE ID = 9007");
            }
        }

        [Fact]
        public async Task TheCatalogueIsStoredAndListedByCountry()
        {
            // The catalogue is written with InsertOrUpdateDB2, so running this test again updates
            // the same rows instead of adding duplicates.
            var maps = await ProjectUtility.TryGetMaps();
            foreach (var m in maps)
                DBMapWrapper.Instance.InsertOrUpdateDB2(m);
            var db = DBMapWrapper.Instance;

            Assert.Equal(new[] { "Arabba", "Hochalm", "Sonnberg" }, maps.Select(m => m.Nome));
            // Of the three maps, only Hochalm is filed under Austria.
            Assert.Equal(new[] { "Hochalm" }, db.GetAllMapsWhereCountry((int)COUNTRY.AUSTRIA));
            var listed = db.GetMapNameToDisplayAndIDWhereCountry(ProjectUtility.AvailableCountrys).Rows.Cast<System.Data.DataRow>();
            // IDs 60 and 61 are listed for the available countries, and 59 is not among them.
            Assert.Equal(new[] { 60, 61 }, listed.Select(r => DBUtility.checkInt(r["ID"])));
            Assert.Equal("Arabba", db.GetMapNameToDislpayFromID(59));
            string name = null;
            // Of the catalogue's maps, 61 is nearest to 10.41 E, 47.51 N, and its name is returned
            // through the ref argument.
            Assert.Equal(61, ProjectUtility.GetNearestMap(ref name, new LngLat(10.41, 47.51)));
            Assert.Equal("Sonnberg", name);
        }

        [Fact]
        public void TheBundledMapOpensWithElevationPathsAndJunctions()
        {
            // Building a Map can replace Map.ActualMap, which the other tests read, so it is
            // restored in the finally block.
            var before = Map.ActualMap;
            try
            {
                var map = new Map(59);
                // Path 1 is a cable car from the Arabba junction up to Porta Vescovo. Its two ends
                // are used below to sample the elevation model in the valley and at the top.
                var lift = map.GetPathFromID(1);
                var valley = lift.getStartRaccordo().GetLngLat();
                var top = lift.getEndRaccordo().GetLngLat();

                Assert.Equal(8, map.GetPaths().Count);
                Assert.Equal(Percorso.FUNIVIA, lift.GetTipoPercorso());
                Assert.Equal(new[] { "Arabba", "Porta Vescovo" }, new[] { lift.getStartRaccordo().Name, lift.getEndRaccordo().Name });
                Assert.Equal(5, map.GetRaccs().Count);
                // One of the map's five junctions is not among those to show.
                Assert.Equal(4, map.GetRaccsToShow().Count);
                Assert.InRange(map.GetElevationFromLngLat(valley), 1600, 1800);
                Assert.InRange(map.GetElevationFromLngLat(top), 2300, 2500);
                Assert.InRange(lift.GetLenghtInMeters(), 1700, 2000);
                // Going down the nearest piste, going up the nearest lift.
                Assert.Equal(2, map.GetNearestPath(false, map.GetLngLat(new PointF(0.42f, 0.72f))));
                // The first argument chooses lifts (true) or pistes (false). The points are given
                // in the map's 0–1 image coordinates and turned into longitude and latitude first.
                Assert.Equal(1, map.GetNearestPath(true, map.GetLngLat(new PointF(0.5f, 0.66f))));
            }
            finally
            {
                Map.ActualMap = before;
            }
        }

        [Fact]
        public void AltitudesAlongATrackAreTakenAtLeastMinmetersApart()
        {
            var lift = Map.ActualMap.GetPathFromID(1);
            var track = new[] { lift.getStartRaccordo().GetLngLat(), lift.getEndRaccordo().GetLngLat() };
            // 1000 points under 2 m apart: about one in eight is 15 m from the last one kept.
            Assert.InRange(ProjectUtility.GetAltitudeFromCoords(15, 1000, track).Length, 100, 150);
        }

        [Fact]
        public void EachOfTheMapsTenAltitudeLevelsHasCells()
        {
            // SegmentMapLevels gives one collection per altitude level, and none of them may be
            // empty.
            Assert.All(ProjectUtility.SegmentMapLevels(), level => Assert.NotEmpty(level));
        }

        [Fact]
        public void APhotoIsStoredUnderTheIDItsInsertGives()
        {
            // The returned row ID is cast to int because the lookup takes an int.
            long id = DBPhotoWrapper.Instance.InsertPhoto(new LngLat(11.87, 46.48), "photo1.jpg", 3, 2);
            Assert.Equal("photo1.jpg", DBPhotoWrapper.Instance.GetAllDataFromID((int)id).Rows[0][DBPhotoHelper.COLUMN_NAME_PATH]);
        }

        [Fact]
        public void AnImageTheMapsZipLacksIsNone()
        {
            Assert.NotNull(ProjectUtility.GetImageFromZip("Arabba", "sfondo.jpg"));
            // An image that the map's zip does not contain gives null rather than an exception.
            Assert.Null(ProjectUtility.GetImageFromZip("Arabba", "sfondosat.jpg"));
        }

        /// <summary>
        /// Builds one part of a run with n points one minute apart. Each point moves 0.001° north
        /// (about 111 m), goes 1 faster than the one before and changes altitude by climb, so a
        /// part with start altitude 2400, climb -100 and n = 5 goes from 2400 down to 2000.
        /// </summary>
        static RecordedPath Part(int path, Percorso type, DateTime start, double lat, float altitude, float climb, float speed, int n)
        {
            var rp = new RecordedPath { StartTime = start, FinalTime = start.AddMinutes(n) };
            rp.SetPath(path, "path " + path);
            rp.setTipoPercorso(type);
            for (int i = 0; i < n; i++)
                rp.AddSpeedAndPos(new SpeedAndPosition(11.87, lat + i * 0.001, speed + i, start.AddMinutes(i), altitude + climb * i));
            return rp;
        }

        [Fact]
        public void ARecordedRunIsSavedLoadedAndGivesItsFigures()
        {
            var t = DateTime.Now.AddMinutes(-20);
            // The run time and the pause time give TIMERATIO = 15 / (15 + 5) = 75 % and
            // EFFECTIVETIME_H = 15 minutes = 900000 ms.
            var run = new RecordedPathList(Map.ActualMap) { TimeRunning = TimeSpan.FromMinutes(15), TimeSleeping = TimeSpan.FromMinutes(5) };
            run.AddRP(Part(1, Percorso.FUNIVIA, t, 46.480, 1700, 100, 5, 5));
            // One piste in two parts, joined again on loading; a last part of under five points is not saved.
            run.AddRP(Part(2, Percorso.PISTANERA, t.AddMinutes(5), 46.485, 2400, -100, 10, 5));
            run.AddRP(Part(2, Percorso.PISTANERA, t.AddMinutes(10), 46.490, 1900, -100, 20, 5));
            run.AddRP(Part(3, Percorso.SEGGIOVIA, t.AddMinutes(15), 46.495, 1500, 100, 5, 3));
            var file = ProjectUtility.DeviceUtility.GetNewRecordPathFile();

            // SaveOnFile's result goes to the constructor, and the list is then loaded from the
            // file. That makes the figures come from the saved form, after the piste parts are
            // joined and the three-point chair-lift part is dropped.
            var loaded = new RecordedPathList(Map.ActualMap, run.SaveOnFile(file));
            loaded.LoadFromFile(file);
            var figures = ProjectUtility.GetPerformanceFromRecordedPath(loaded);

            // Two paths are left: the cable car and the joined piste.
            Assert.Equal(2, loaded.size());
            Assert.Equal(1, figures[PerformanceKey.NSLOPES].DoubleValue);
            // The joined piste runs from 2400 m down to 1500 m, a drop of 900 m. Without the join,
            // the drop would be two separate 400 m runs.
            Assert.Equal(900, figures[PerformanceKey.DISLIVELLOTOT_M].DoubleValue);
            // The highest speed is the last point of the second piste part: 20 + 4 = 24.
            Assert.Equal(24, figures[PerformanceKey.MAXSPEED].DoubleValue);
            Assert.Equal(12, figures[PerformanceKey.MEANSPEED].DoubleValue);
            Assert.Equal(75, figures[PerformanceKey.TIMERATIO].DoubleValue, 3);
            Assert.Equal(900000, figures[PerformanceKey.EFFECTIVETIME_H].DoubleValue);
            Assert.Equal(0, figures[PerformanceKey.SLOPES_AT_H].DoubleValue);
            // The range fits thirteen steps of 0.001° latitude, about 1445 m in all: four on the
            // cable car and nine on the joined piste.
            Assert.InRange(figures[PerformanceKey.KM].DoubleValue, 1400, 1500);
        }

        [Fact]
        public void TextsAreTranslatedForTheDevicesLanguageOrLeftAsTheyAre()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                Assert.Equal("Slopes", DBLanguageWrapper.Translate("Slopes"));
                // Only the culture decides the language. It is set to German here and restored in
                // the finally block, because other tests run on this thread.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-AT");
                Assert.Equal("Pisten", DBLanguageWrapper.Translate("Slopes"));
                // The second argument cuts the result to that many characters: "Pisten" becomes
                // "Pis".
                Assert.Equal("Pis", DBLanguageWrapper.Translate("Slopes", 3));
                Assert.Equal("Chairlift queue", DBLanguageWrapper.Translate("Chairlift queue"));
                // Text with no translation is returned as it is, and it is still cut: "Chairlift
                // queue" becomes "Chair".
                Assert.Equal("Chair", DBLanguageWrapper.Translate("Chairlift queue", 5));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AMapIsBoughtOnlyBySetMapBoughtAndCreditsComeFromTheProductCounters()
        {
            var db = DBMapWrapper.Instance;
            db.InsertOrUpdateDB2(new MapModel { ID = 9005, IDMAPCopia = -1, Nome = "Testalm", NameToDisplay = "Testalm", Country = (int)COUNTRY.AUSTRIA });
            // The three counters are saved first so that the finally block can put them back.
            // Otherwise the credits this test adds and uses would carry over to other tests.
            int bought = ProjectUtility.GetMapBoughtCount(), threes = ProjectUtility.GetProductIsBought(PRODUCTTYPE.THREEMAPS), credits = ProjectUtility.GetCredits();
            try
            {
                Assert.False(ProjectUtility.GetMapIsBought(9005));
                // Buying the three-map product adds three credits.
                ProjectUtility.SetProductIsBought(PRODUCTTYPE.THREEMAPS);
                Assert.Equal(credits + 3, ProjectUtility.GetCredits());
                ProjectUtility.SetMapIsBought(9005);
                // Buying the same map a second time costs nothing more: only one of the three
                // credits is used.
                ProjectUtility.SetMapIsBought(9005);
                Assert.True(ProjectUtility.GetMapIsBought(9005));
                Assert.Equal(credits + 2, ProjectUtility.GetCredits());
            }
            finally
            {
                db.DeleteWhere(" WHERE ID = 9005");
                ProjectUtility.SetConfigInt("MapBoughtCount", bought);
                ProjectUtility.SetConfigInt(PRODUCTTYPE.THREEMAPS.ToString(), threes);
            }
        }
    }
}
