/*
 * Static helpers shared across the app: server endpoint strings built from one base address,
 * platform services resolved on first use, terrain math over the loaded map, a purchase and credit
 * ledger kept in the config database, readers for files packed in each map's zip, and a few HTTP
 * calls. The terrain methods read Map.ActualMap, so a map must be loaded first, and the slope-map
 * builders also write its MaxSlope. GetCredits derives the credit count on each call from
 * per-product purchase counters minus MapBoughtCount, so buying and spending work by changing
 * those counters. Horizontal distances throughout treat one degree of latitude or longitude as
 * 111000 meters. Zip entries whose names end in E pass through Encryption.Decrypt before they are
 * returned.
 */
using App3.Domain.Intefaces;
using App3.Serializable;
using App3.sqlite;
using App3.Statistics;
using GLComponents.Interfaces;
using GLComponents.Models;
using GLRendering.GLComponents;
using GLRendering.GLComponents.Interfaces;
using MoreLinq;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace App3.Domain
{
	public static class ProjectUtility
	{
		/// <summary>
		/// Each of the four cached services starts null and is filled on the first read of its
		/// property from the MvvmCross IoC container, so the container must hold a registration for
		/// the interface before that first read.
		/// </summary>
		static IDeviceUtility _DeviceUtility = null;
		static IColorFactory _ColorFactory;
		static IOTK _OTK;
		static IEncryption _Encryption;
		/// <summary>
		/// The app's server: the APP3_SERVER environment variable (e.g. http://127.0.0.1:8080/) when
		/// it is set, else the product's own. Every server address below is derived from it.
		/// </summary>
		static readonly string Server = Environment.GetEnvironmentVariable("APP3_SERVER")?.TrimEnd('/');
		/// <summary>
		/// Static field initializers run in textual order, so Domain must stay below Server and
		/// above every field built from it; moved lower, those fields would see null and hold only
		/// their path.
		/// </summary>
		public static string Domain = Server == null ? "https://www.alpinemaps.example/" : Server + "/";
		/// <summary>
		/// With no override this uses its own host rather than Domain's; with APP3_SERVER set it
		/// joins the same base as Domain.
		/// </summary>
		public static string LoginURL = Server == null ? "https://www.slopelog.example/login.aspx" : Server + "/login.aspx";

        /// <summary>
        /// Every endpoint below is Domain plus a path. Fields holding {0} and higher placeholders
        /// are composite format strings whose arguments must follow the placeholder numbers.
        /// </summary>
        public static string PostMapBought = Domain + "Account/MapBought";
        public static string GetUserPhoto = Domain + "Account/Photo";

		public static string GetUserTeamPhoto = Domain + "Team/UserFriendPhoto?userid={0}";

		public static string GetUserInfoURL = Domain + "Account/GetUserInfo";

		public static string PostRegisterURL = Domain + "Account/Register";

		public static string CheckCookiesURL = Domain + "Account/CheckLogin";

		/// <summary>
		/// Not built from Server, so APP3_SERVER leaves this address unchanged.
		/// </summary>
		public static string GoogleSearch = "https://www.google.it/search?q=alpinemaps&ie=&oe=";

		public static string PostRunURL = Domain + "Review/PostRun";

		public static string SearchPlaces = Domain + "GSearch/index";
		public static string GetPlaceDetail = Domain + "GSearch/GetPlaceDetail";

		public static string PerformanceURL = Domain + "Performance/ShowPerformanceLite?PerformanceID={0}";
		public static string PerformanceTeamURL = Domain + "Performance/ShowPerformances?RoomID={0}";
		public static string GooglePlaceDetail = Domain + "GSearch/GooglePlaceDetail?ID={0}";

		public static string ShowMaps = Domain + "Map/ShowLite?idcountry={0}";
		public static string ShowMapsDroid = Domain + "Map/ShowLiteDroid?idcountry={0}";

		public static string TermsOfuse = Domain + "Home/TermsOfuse";

		public static string GetSearch = Domain + "seo/GetSearch";

		public static string GetMaps = Domain + "Map/GetMapsData";

		public static string SetVerticalExaggeration = Domain + "Map/SetVerticalExaggeration";

		public static string SendTrackURL = Domain + "Map/SendTrack";
		public static string GetFreeMapURL = Domain + "Map/GetFreeMap";

		public static string Login = Domain + "Account/Login";

		public static string ListMap = Domain + "Map/ListMap?IndexCountry={0}&IndexApp={1}";

		public static string ListMapWithLocation = Domain + "Map/ListMap?IndexCountry={0}&IndexApp={1}&lng={2}&lat={3}";

		public static string BuyMap = Domain + "Map/BuyMap?id={0}&credits={1}";

		public static string accessRoomRequestURL = Domain + "Team/AccessRoomRequest";

		public static string ListUserFriends = Domain + "Team/ListUserFriends?MapID={0}&checkedUsers={1}&selectedRoomID={2}&sharepos={3}&prouctmappartyID={4}";

		public static string TeamPositionURL = Domain + "Team/Position?RoomID={0}";

		public static string WeatherURL = Domain + "Weather/index?MapID={0}";

		public static string GetProductCount = Domain + "Products/CheckProduct?productName={0}";

		public static string BuyProduct = Domain + "Products/BuyProduct?productName={0}&ncredits={1}";
		public static string BuyProductAnonimous = Domain + "Products/BuyProductAnonimous?productName={0}";

		public static string AddPerformance = Domain + "Performance/AddPerformance";


		/// <summary>
		/// The build's edition. AvailableCountrys and SuffixProducts branch on it, and
		/// SetProductIsBought treats ITALY differently.
		/// </summary>
		public static COUNTRY AppBuilded = COUNTRY.AUSTRIA;

		/// <summary>
		/// Builds that are not a country's edition; AppBuilded holds a COUNTRY or one of these.
		/// </summary>
		public static class APPBUILD
		{
			/// <summary>
			/// Unless COUNTRY declares a member equal to -1, this value matches none of the checks
			/// in AvailableCountrys or SuffixProducts and so takes their fallback branches.
			/// </summary>
			public const COUNTRY KIDS_APP = (COUNTRY)(-1);
		}

		public static IImage LoadImageFromBundle(string name)
		{
			return DeviceUtility.LoadImageFromBundle(name);
		}

		public static IImage LoadImageFromFile(string filepath)
		{
			return DeviceUtility.LoadImageFromFile(filepath);
		}

		/// <summary>
		/// LoadImageFromBundle, LoadImageFromFile, ReverseInt, ReverseDouble, MapTableLocalPath and
		/// every zip reader below go through this property.
		/// </summary>
		public static IDeviceUtility DeviceUtility
		{
			get
			{
				if (_DeviceUtility == null)
					_DeviceUtility = MvvmCross.Mvx.IoCProvider.Resolve<IDeviceUtility>();
				return _DeviceUtility;
			}
		}

		public static IColorFactory ColorFactory
		{
			get
			{
				if (_ColorFactory == null)
					_ColorFactory = MvvmCross.Mvx.IoCProvider.Resolve<IColorFactory>();
				return _ColorFactory;
			}
		}

		public static IOTK OTK
		{
			get
			{
				if (_OTK == null)
					_OTK = MvvmCross.Mvx.IoCProvider.Resolve<GLComponents.Models.IOTK>();
				return _OTK;
			}
		}


		public static bool Debug()
		{
			return false;
		}



		/// <summary>
		/// Each read returns a new array. AUSTRIA builds also get GERMANY, and any unlisted build,
		/// such as KIDS_APP, gets NEWZELAND and AUSTRALIA. GetNearestMap and the ALLMAPS credit
		/// count both filter maps by this list.
		/// </summary>
		public static COUNTRY[] AvailableCountrys
		{
			get
			{
				if (AppBuilded == COUNTRY.ITALY)
					return new COUNTRY[] { COUNTRY.ITALY };
				if (AppBuilded == COUNTRY.SWISS)
					return new COUNTRY[] { COUNTRY.SWISS };
				if (AppBuilded == COUNTRY.AUSTRIA)
					return new COUNTRY[] { COUNTRY.AUSTRIA, COUNTRY.GERMANY };
				if (AppBuilded == COUNTRY.FRANCE)
					return new COUNTRY[] { COUNTRY.FRANCE };
				if (AppBuilded == COUNTRY.AUSTRALIA)
					return new COUNTRY[] { COUNTRY.AUSTRALIA };
				if (AppBuilded == COUNTRY.NEWZELAND)
					return new COUNTRY[] { COUNTRY.NEWZELAND };
				if (AppBuilded == COUNTRY.USA)
					return new COUNTRY[] { COUNTRY.USA };
				if (AppBuilded == COUNTRY.NORWAY)
					return new COUNTRY[] { COUNTRY.NORWAY };
				if (AppBuilded == COUNTRY.SWEDEN)
					return new COUNTRY[] { COUNTRY.SWEDEN };
				return new COUNTRY[] { COUNTRY.NEWZELAND, COUNTRY.AUSTRALIA };
			}
		}



		/// <summary>
		/// Appended to product names by the edition. ITALY and any build not listed share the
		/// unsuffixed names.
		/// </summary>
		public static string SuffixProducts {
			get {
				if (AppBuilded == COUNTRY.ITALY)
					return "";
				if (AppBuilded == COUNTRY.SWISS)
					return "_swiss";
				if (AppBuilded == COUNTRY.AUSTRIA)
					return "_austria";
				if (AppBuilded == COUNTRY.FRANCE)
					return "_france";
				if (AppBuilded == COUNTRY.AUSTRALIA)
					return "_australia";
				if (AppBuilded == COUNTRY.NEWZELAND)
					return "_newzeland";
				if (AppBuilded == COUNTRY.USA)
					return "_usa";
				if (AppBuilded == COUNTRY.NORWAY)
					return "_norway";
				if (AppBuilded == COUNTRY.SWEDEN)
					return "_sweden";
				return "";
			}
		}


		public static IEncryption Encryption {
			get {
				if (_Encryption == null)
					_Encryption = MvvmCross.Mvx.IoCProvider.Resolve<IEncryption>();
				return _Encryption;
			}
		}

		public static int ReverseInt(int value)
		{
			return DeviceUtility.ReverseInt(value);
		}

		public static double ReverseDouble(double value)
		{
			return DeviceUtility.ReverseDouble(value);
		}



		public static string MapTableLocalPath { get { return DeviceUtility.MapTableLocalPath; } }

		/// <summary>
		/// GetCredits subtracts MapBoughtCount, so raising it by one lowers the derived credits by
		/// one. A missing key counts as 0.
		/// </summary>
		public static void AddOneCreditToMapBoughtCount()
		{
			var val = DBConfigWrapper.Instance.GetInt("MapBoughtCount") ?? 0;
			val += 1;
			DBConfigWrapper.Instance.SetInt("MapBoughtCount", val);
		}

		/// <summary>
		/// The counter may go below zero; GetCredits then adds the negative count back as extra
		/// credits, which SetProductIsBought relies on for ITALY builds.
		/// </summary>
		public static void RemoveOneCreditToMapBoughtCount()
		{
			var val = DBConfigWrapper.Instance.GetInt("MapBoughtCount") ?? 0;
			val -= 1;
			DBConfigWrapper.Instance.SetInt("MapBoughtCount", val);
		}

		/// <summary>
		/// Plain Euclidean distance in the points' own units, with no degree-to-meter scaling.
		/// </summary>
		public static float GetDistance(PointF p1, PointF p2)
		{
			return (float)Math.Sqrt((p1.X - p2.X) * (p1.X - p2.X) + (p1.Y - p2.Y) * (p1.Y - p2.Y));
		}

		/// <summary>
		/// Sends the two points through the path method, so they are measured on the same 111000
		/// meters-per-degree scale.
		/// </summary>
		public static float GetDistance(LngLat lnglatstart, LngLat lnglatstop)
		{
			return getDistanzaPercorsaFromCoordinate(new LngLat[] { lnglatstart, lnglatstop });

		}

		/// <summary>
		/// Builds a new list, so later changes to either the list or the array do not reach the
		/// other.
		/// </summary>
		public static List<T> ArrayToList<T>(T[] array)
		{
			List<T> list = new List<T>();
			foreach (T t in array)
				list.Add(t);
			return list;
		}

		/// <summary>
		/// Sums the straight segment lengths. Example: three points each 0.001 degrees of latitude
		/// apart give 111 + 111 = 222 meters. Fewer than two points give 0.
		/// </summary>
		public static float getDistanzaPercorsaFromCoordinate(LngLat[] lnglat)
		{
			float dist = 0.0F;

			for (int i = 0; i < lnglat.Length - 1; i++)
			{
				LngLat start = lnglat[i];
				LngLat end = lnglat[i + 1];
				float sottodist = (float)Math.Sqrt((end.Latitude - start.Latitude) * (end.Latitude - start.Latitude) +
			(start.Longitude - end.Longitude) * (start.Longitude - end.Longitude)) * 111000;
				dist += sottodist;
			}
			return dist;
		}

		/// <summary>
		/// Longitudes and latitudes are resampled separately to finalLenght values each by
		/// Utility.Interpolation, then paired back by index.
		/// </summary>
		public static LngLat[] InterpolationLngLat(LngLat[] lnglat, int finalLenght)
		{
			double[] lng = GetLngFromLngLat(lnglat);
			double[] lat = GetLatFromLngLat(lnglat);
			lng = Utility.Interpolation(lng, finalLenght);
			lat = Utility.Interpolation(lat, finalLenght);
			return ComponeLngLat(lng, lat);
		}

		/// <summary>
		/// Resamples the track to finalLength points, then always keeps the first point's elevation
		/// and keeps each later point only once it lies at least minmeters from the last point
		/// kept. Example: points 10 m apart with minmeters 20 keep every second point.
		/// </summary>
		public static double[] GetAltitudeFromCoords(int minmeters, int finalLength, LngLat[] lnglat)
		{
			List<double> finalArray = new List<double>();

			lnglat = InterpolationLngLat(lnglat, finalLength);

			int cnt = 0;
			List<double> AltitudeFromCoords = new List<double>();
			AltitudeFromCoords.Add(Map.ActualMap.GetElevationFromLngLat(lnglat[cnt]));

			// The break at the last index stops the loop before lnglat[i + 1] would run past the
			// end.
			for (int i = 0; i < lnglat.Length; i++)
			{
				if (i == lnglat.Length - 1)
				{

					break;
				}
				// start moves forward to each point kept, so every distance is measured from the
				// last point kept.
				LngLat start = lnglat[cnt];
				LngLat end = lnglat[i + 1];
				double sottodist = Math.Sqrt((end.Latitude - start.Latitude) * (end.Latitude - start.Latitude) +
			(start.Longitude - end.Longitude) * (start.Longitude - end.Longitude)) * 111000;
				// A skipped point leaves cnt in place, so the next distance is measured across the
				// gap from the same kept point.
				if (sottodist < minmeters)
					continue;
				cnt = i + 1;
				AltitudeFromCoords.Add(Map.ActualMap.GetElevationFromLngLat(end));
			}
			return AltitudeFromCoords.ToArray();
		}


		/// <summary>
		/// Samples six points 15 m from the given point, 60 degrees apart, and returns the steepest
		/// as a percentage. A flat neighbourhood returns 0.
		/// </summary>
		public static double GetMaximumPendenza360(LngLat lnglat)
		{
			double displacementMeters = 15;
			double AngleDegrees = 60;
			double actualDegreesAngle = 0;
			double maxpend = 0;
			double initElevation = Map.ActualMap.GetElevationFromLngLat(lnglat);

			for (int i = 0; i < 6; i++)
			{
				double posx = displacementMeters * Math.Cos(actualDegreesAngle * Math.PI / 180d);
				double posy = displacementMeters * Math.Sin(actualDegreesAngle * Math.PI / 180d);
				actualDegreesAngle += AngleDegrees;
				LngLat sidepoint = new LngLat(lnglat.Longitude + (posx / 111000d), lnglat.Latitude + (posy / 111000d));

				double sidepointelevation = Map.ActualMap.GetElevationFromLngLat(sidepoint);
				// A side point whose elevation reads exactly 0 is left out of the maximum.
				if (sidepointelevation == 0) continue;
				double meters = Math.Sqrt((lnglat.Latitude - sidepoint.Latitude) * (lnglat.Latitude - sidepoint.Latitude) +
							 (lnglat.Longitude - sidepoint.Longitude) * (lnglat.Longitude - sidepoint.Longitude)) * 111000;
				// The divisor is the straight-line length, including the height difference.
				// Example: 15 m across with a 15 m drop gives 15 / 21.21 * 100 ≈ 70.7, not 100.
				meters = Math.Sqrt(meters * meters + (initElevation - sidepointelevation) * (initElevation - sidepointelevation));
				double dislev = (initElevation - sidepointelevation);
				var curpend = Math.Abs((float)(dislev / meters) * 100);
				if (curpend > maxpend)
					maxpend = curpend;
			}

			return maxpend;
		}


		/// <summary>
		/// Fills one value per map cell in row-major order (x + y * Width) by running
		/// GetMaximumPendenza360 at each cell's position.
		/// </summary>
		public static float[] GetSlopeMap()
		{
			double maxslope = double.MinValue;
			float[] slopes = new float[Map.ActualMap.Width * Map.ActualMap.Height];
			for (int y = 0; y < Map.ActualMap.Height; y++) {
				for (int x = 0; x < Map.ActualMap.Width; x++) {
					// x and y are divided by the map size, so GetLngLat receives coordinates from
					// 0 up to just under 1.
					float lng = ((float)x) / Map.ActualMap.Width;
					float lat = ((float)y) / Map.ActualMap.Height;
					float maxslopelocal = (float)GetMaximumPendenza360(Map.ActualMap.GetLngLat(new PointF(lng, lat)));
					slopes[x + (y * Map.ActualMap.Width)] = maxslopelocal;
					if (maxslopelocal > maxslope)
						maxslope = maxslopelocal;
				}
			}
			// Side effect: later readers of Map.ActualMap.MaxSlope see the maximum from this pass.
			Map.ActualMap.MaxSlope = maxslope;
			return slopes;
		}

		/// <summary>
		/// Computes slopes on a newwidth by newheight grid over the map, stores the largest in
		/// Map.ActualMap.MaxSlope, and encodes each cell as one of seven colors by its share of
		/// that maximum.
		/// </summary>
		static byte[] ElaborateSlopesMap(int newwidth, int newheight)
		{
			double maxslope = double.MinValue;
			double[] slopes = new double[newwidth * newheight];
			for (int y = 0; y < newheight; y++) {
				for (int x = 0; x < newwidth; x++) {
					float lng = ((float)x) / newwidth;
					float lat = ((float)y) / newheight;
					double maxslopelocal = GetMaximumPendenza360(Map.ActualMap.GetLngLat(new PointF(lng, lat)));
					slopes[x + (y * newwidth)] = maxslopelocal;
					if (maxslopelocal > maxslope)
						maxslope = maxslopelocal;
				}
			}
			Map.ActualMap.MaxSlope = maxslope;
			// Four bytes per cell, written in the same row-major order as the slopes.
			byte[] result = new byte[slopes.Length * 4];
			using (BinaryWriter writer = new BinaryWriter(new MemoryStream(result)))
				for (int i = 0; i < slopes.Length; i++) {
					byte r = 0, g = 0, b = 0, a = 255;
					// The byte cast truncates. Example: maximum 60 and slope 25 give 25 / 60 * 6 =
					// 2.5, so case 2; only a slope equal to the maximum reaches 6 and the default
					// case.
					switch ((byte)((slopes[i] / maxslope) * 6)) {
						case 0:
							r = 46;
							g = 80;
							b = 200;
							break;
						case 1:
							r = 60;
							g = 136;
							b = 184;
							break;
						case 2:
							r = 104;
							g = 182;
							b = 56;
							break;
						case 3:
							r = 190;
							g = 184;
							b = 0;
							break;
						case 4:
							r = 198;
							g = 120;
							b = 40;
							break;
						case 5:
							r = 192;
							g = 10;
							b = 15;
							break;
						default:
							r = 216;
							g = 20;
							b = 126;
							break;
					}
					// Bytes go out in b, g, r, a order, with alpha always 255.
					writer.Write(b);
					writer.Write(g);
					writer.Write(r);
					writer.Write(a);
				}
			return result;
		}

		public static byte[] GetSlopesMap(int newwidth, int newheight)
		{
			return ElaborateSlopesMap(newwidth, newheight);
		}

		/// <summary>
		/// Groups map cells into ten altitude levels evenly spaced from the minimum altitude to
		/// the maximum. A cell is kept only when it lies within half of 1 % of the altitude range from
		/// its level.
		/// </summary>
		public static List<PointF>[] SegmentMapLevels()
		{
			int width = Map.ActualMap.Width;
			int height = Map.ActualMap.Height;
			double maxval = Map.ActualMap.MaxAltitude;
			double minval = Map.ActualMap.MinAltitude;
			double delta = maxval - minval;
			double deltagetnerl = delta / 100;
			double[] colorsindex = new double[10];
			for (int i = 0; i < colorsindex.Length; i++)
				colorsindex[i] = minval + ((delta / (colorsindex.Length - 1)) * i);

			// A level with no kept cell stays null in the returned array, so callers must check
			// each entry.
			List<PointF>[] result = new List<PointF>[colorsindex.Length];
			for (int y = 0; y < height; y++) {
				for (int x = 0; x < width; x++) {
					// GetElevation takes the row first and then the column; the stored point keeps
					// x first.
					double actlev = Map.ActualMap.GetElevation(y, x);
					// Example: altitudes from 1000 to 1900 make levels 1000, 1100 and up to 1900,
					// with a tolerance of 9 / 2 = 4.5. A cell at 1203 rounds to index 2 (level
					// 1200) and is kept because it lies between 1195.5 and 1204.5.
					int index = (int)Math.Round(((actlev - minval) / delta) * (colorsindex.Length - 1));
					double minlv = colorsindex[index] - deltagetnerl / 2;
					double maxlv = colorsindex[index] + deltagetnerl / 2;
					if ((actlev < maxlv) && (actlev > minlv)) {
						if (result[index] == null)
							result[index] = new List<PointF>();
						result[index].Add(new System.Drawing.PointF(x, y));
					}

				}
			}
			return result;
		}

		/// <summary>
		/// Brings both arrays to the same length, then reads elevations for the track points from
		/// Map.ActualMap and returns absolute slope percentages.
		/// </summary>
		public static double[] GetPendenzeFromElevations(double[] altitudes, LngLat[] lnglat)
		{
			if (altitudes.Length < lnglat.Length)
				altitudes = Utility.Interpolation(altitudes, lnglat.Length);
			else if (altitudes.Length > lnglat.Length)
				lnglat = ProjectUtility.InterpolationLngLat(lnglat, altitudes.Length);


			int cnt = 0;
			float prevslope = -1;
			List<float> slopes = new List<float>();
			for (int i = 0; i < lnglat.Length - 1; i++) {
				// start is the last point that produced a slope, so short steps are joined until
				// the length reaches 15 m.
				LngLat start = lnglat[cnt];
				LngLat end = lnglat[i + 1];

				var osa = Map.ActualMap.GetElevationFromLngLat(start);
				var osb = Map.ActualMap.GetElevationFromLngLat(end);

				double meters = Math.Sqrt((end.Latitude - start.Latitude) * (end.Latitude - start.Latitude) +
							 (start.Longitude - end.Longitude) * (start.Longitude - end.Longitude)) * 111000;
				meters = Math.Sqrt(meters * meters + (osa - osb) * (osa - osb));
				if (meters < 15)
					continue;

				double dislev = (osa - osb);
				cnt = i + 1;
				float curslope = Math.Abs((float)(dislev / meters) * 100);
				// Each slope after index 0 is averaged with the previous stored slope, which
				// smooths the series.
				if (i > 0)
					curslope = (curslope + prevslope) / 2;
				slopes.Add(curslope);
				prevslope = curslope;
			}
			// Two or fewer slopes give a two-element array of zeros. Otherwise the last slope is
			// dropped; example: three slopes give two outputs.
			if (slopes.Count <= 2)
				return new double[2];
			double[] output = new double[slopes.Count - 1];
			for (int i = 0; i < slopes.Count - 1; i++)
				output[i] = Math.Abs(slopes[i]);
			return output;
		}

		/// <summary>
		/// A null path gives an empty dictionary. Otherwise each key is added once, and a second
		/// Add of any key would throw.
		/// </summary>
		public static Dictionary<PerformanceKey, PerformanceItem> GetPerformanceFromRecordedPath(RecordedPathList lastrecpath)
		{
			Dictionary<PerformanceKey, PerformanceItem> performanceDic = new Dictionary<PerformanceKey, PerformanceItem>();

			if (lastrecpath == null)
				return performanceDic;

			performanceDic.Add(
				PerformanceKey.DISLIVELLOTOT_M,
				new PerformanceItem(PerformanceKey.DISLIVELLOTOT_M) { DoubleValue = lastrecpath.GetDislevelTraveled() });
			// Holds TimeRunning in milliseconds, whatever the key's name suggests.
			performanceDic.Add(
				PerformanceKey.EFFECTIVETIME_H,
				new PerformanceItem(PerformanceKey.EFFECTIVETIME_H) { DoubleValue = lastrecpath.TimeRunning.TotalMilliseconds });

			performanceDic.Add(
				PerformanceKey.MAXSPEED,
				new PerformanceItem(PerformanceKey.MAXSPEED) { DoubleValue = lastrecpath.GetTotalMaxSpeed() });
			performanceDic.Add(
				PerformanceKey.MEANSPEED,
				new PerformanceItem(PerformanceKey.MEANSPEED) { DoubleValue = lastrecpath.GetTotalMeanSpeed() });

			performanceDic.Add(
				PerformanceKey.KM,
				new PerformanceItem(PerformanceKey.KM) { DoubleValue = lastrecpath.GetDistanceTraveled() });

			performanceDic.Add(
				PerformanceKey.NSLOPES,
				new PerformanceItem(PerformanceKey.NSLOPES) { DoubleValue = lastrecpath.GetNPaths() });


			// Paths per hour is only computed once the path has lasted half an hour. Example: 7
			// paths over 2.5 hours give 2.8; under 0.5 hours it stays 0.
			double slopesathour = 0;
			if (lastrecpath.Duration.TotalHours >= .5) {
				slopesathour = lastrecpath.GetNPaths() / lastrecpath.Duration.TotalHours;
			}
			performanceDic.Add(PerformanceKey.SLOPES_AT_H,
				new PerformanceItem(PerformanceKey.SLOPES_AT_H) { DoubleValue = Math.Round(slopesathour, 2) });


			// The percentage of running time in running plus sleeping time. Example: 45 minutes
			// running and 15 sleeping give 75.
			performanceDic.Add(PerformanceKey.TIMERATIO,
				new PerformanceItem(PerformanceKey.TIMERATIO) { DoubleValue = (float)lastrecpath.TimeRunning.TotalMilliseconds / (float)(lastrecpath.TimeRunning.TotalMilliseconds + lastrecpath.TimeSleeping.TotalMilliseconds) * 100f });
			performanceDic.Add(PerformanceKey.USER_NAME,
				new PerformanceItem(PerformanceKey.USER_NAME) { StringValue = "My Performance" });
			return performanceDic;
		}

		/// <summary>
		/// Uses the recorded altitudes instead of the map's, joins steps until a segment is at
		/// least 2 m long, and does no smoothing. The sign of each slope is kept until the absolute
		/// value is taken at output.
		/// </summary>
		public static double[] GetPendenzeFromElevations(List<SpeedAndPosition> speeds)
		{
			int cnt = 0;
			List<float> slopes = new List<float>();
			for (int i = 0; i < speeds.Count - 1; i++) {
				LngLat start = speeds[cnt].position;
				LngLat end = speeds[i + 1].position;

				double osa = speeds[cnt].altitude;
				double osb = speeds[i + 1].altitude;

				double meters = Math.Sqrt((end.Latitude - start.Latitude) * (end.Latitude - start.Latitude) +
							 (start.Longitude - end.Longitude) * (start.Longitude - end.Longitude)) * 111000;
				meters = Math.Sqrt(meters * meters + (osa - osb) * (osa - osb));
				if (meters < 2)
					continue;

				double dislev = (osa - osb);
				cnt = i + 1;
				float curslope = (float)(dislev / meters) * 100;
				slopes.Add(curslope);
			}
			if (slopes.Count <= 2)
				return new double[2];
			double[] output = new double[slopes.Count - 1];
			for (int i = 0; i < slopes.Count - 1; i++)
				output[i] = Math.Abs(slopes[i]);
			return output;
		}

		/// <summary>
		/// The output length follows lng, so lat must have at least as many values.
		/// </summary>
		public static LngLat[] ComponeLngLat(double[] lng, double[] lat)
		{
			LngLat[] output = new LngLat[lng.Length];
			for (int i = 0; i < output.Length; i++)
				output[i] = new LngLat(lng[i], lat[i]);
			return output;
		}


		public static double[] GetLngFromLngLat(LngLat[] lnglat)
		{
			double[] result = new double[lnglat.Length];
			for (int i = 0; i < lnglat.Length; i++)
				result[i] = lnglat[i].Longitude;
			return result;
		}

		public static double[] GetLatFromLngLat(LngLat[] lnglat)
		{
			double[] result = new double[lnglat.Length];
			for (int i = 0; i < lnglat.Length; i++)
				result[i] = lnglat[i].Latitude;
			return result;
		}


		public static string SiteURL
		{
			get
			{
				return Domain + "MapsNew/";
			}
		}

		public static string MapTableURL
		{
			get
			{
				return Domain + "Maps/MapsTable2_e.txt";
			}
		}

		/// <summary>
		/// Example: a map named Alps resolves to SiteURL followed by Alps.zip.
		/// </summary>
		public static string GetMapURL(string map)
		{
			return SiteURL + map + ".zip";
		}

		public static void SetConfigString(string key, string value)
		{
			DBConfigWrapper.Instance.SetString(key, value);
		}

		public static void RemoveConfig(string key)
		{
			// The key goes through DBUtility.ObjectToString before it is joined into the WHERE
			// text. Stored keys carry their type's suffix (see DBConfigWrapper), so each is removed.
			foreach (var suffix in new[] { "_int", "_float", "_bool", "_string" })
				DBConfigWrapper.Instance.DeleteWhere(" WHERE " + DBConfigHelper.COLUMN_NAME_KEY + " = " + DBUtility.ObjectToString(key + suffix));
		}

		public static string GetConfigString(string key)
		{
			return DBConfigWrapper.Instance.GetString(key);
		}

		public static void SetConfigBool(string key, bool value)
		{
			DBConfigWrapper.Instance.SetBool(key, value);
		}

		/// <summary>
		/// A key that was never stored returns valuedefault.
		/// </summary>
		public static bool GetConfigBool(string key, bool valuedefault = false)
		{
			var stored = DBConfigWrapper.Instance.GetBool(key);
			if (stored == null) return valuedefault;
			return stored.Value;
		}

		/// <summary>
		/// Written through SetConfigInt, so RemoveConfig("Actualmap") clears it along with the
		/// other typed suffixes.
		/// </summary>
		public static void SetConfigActualMap(int idMap)
		{
			SetConfigInt("Actualmap", idMap);
		}

		public static int? GetConfigActualMap()
		{
			return GetConfigInt("Actualmap");
		}

		public static void SetConfigInt(string key, int value)
		{
			DBConfigWrapper.Instance.SetInt(key, value);
		}

		public static int? GetConfigInt(string key)
		{
			return DBConfigWrapper.Instance.GetInt(key);
		}


		/// <summary>
		/// Scans the maps of AvailableCountrys, treating each row's COLUMN_NAME_OVEST and
		/// COLUMN_NAME_NORD values as longitude and latitude, and returns the id of the closest.
		/// mapname changes only when a closer row is found, so with no rows it keeps its input and
		/// the result is -1.
		/// </summary>
		public static int GetNearestMap(ref string mapname, LngLat loc)
		{
			try {
				DataTable tbl = DBMapWrapper.Instance.GetAllMapsLocationWhereIDCountrys(AvailableCountrys);
				float mind = float.MaxValue;
				int mindIndex = -1;
				foreach (DataRow r in tbl.Rows) {
					float dist = GetDistance(new LngLat(loc.Longitude, loc.Latitude), new LngLat(DBUtility.checkDouble(r[DbMapHelper.COLUMN_NAME_OVEST]), DBUtility.checkDouble(r[DbMapHelper.COLUMN_NAME_NORD])));
					if (dist < mind) {
						mindIndex = DBUtility.checkInt(r[DBbaseHelper._ID]);
						mapname = DBUtility.checkString(r[DbMapHelper.COLUMN_NAME_NOME_TO_DISPLAY]);
						mind = dist;
					}
				}

				return mindIndex;

			} catch {
				return -1;
			}


		}

		public static bool GetMapIsBought(int mapid)
		{
			return DBMapWrapper.Instance.GetMapBought(mapid);
		}

		public static void SetMapIsBought(int mapid)
		{
			DBMapWrapper.Instance.setMapBought(mapid);
		}


		/// <summary>
		/// Sums the purchase counters, subtracts MapBoughtCount and floors the result at 0.
		/// Example: MAP_1 = 1, THREEMAPS = 1 and MapBoughtCount = 2 give 1 + 3 - 2 = 2.
		/// </summary>
		public static int GetCredits()
		{
			int credits = -GetMapBoughtCount();
			credits += GetProductIsBought(PRODUCTTYPE.PARTY_MAP);
			credits += GetProductIsBought(PRODUCTTYPE.MAP_1);
			credits += GetProductIsBought(PRODUCTTYPE.MAP_2);
			credits += GetProductIsBought(PRODUCTTYPE.MAP_3);
			credits += GetProductIsBought(PRODUCTTYPE.MAP_4);
			credits += GetProductIsBought(PRODUCTTYPE.MAP_5);
			credits += GetProductIsBought(PRODUCTTYPE.MAP_6);
			credits += GetProductIsBought(PRODUCTTYPE.THREEMAPS) * 3;
			// ALLMAPS is worth as many credits as there are maps for the countries in
			// AvailableCountrys.
			credits += GetProductIsBought(PRODUCTTYPE.ALLMAPS) * DBMapWrapper.Instance.GetCountMapsWhereIDCountrys(AvailableCountrys);
			if (credits < 0) credits = 0;
			return credits;
		}

		/// <summary>
		/// These four methods store a count as encrypted text under MapToDeliver. AddCredits and
		/// RemoveCredits start from GetCredits' derived value, and RemoveCredits floors the result
		/// at 0.
		/// </summary>
		public static void SetCredits(int ncredits)
		{
			DBConfigWrapper.Instance.SetString("MapToDeliver", Encryption.EncryptString(ncredits.ToString()));
		}

		public static void RemoveCredits(int ncredits)
		{
			float n2 = GetCredits() - ncredits;
			if (n2 < 0)
				n2 = 0;
			DBConfigWrapper.Instance.SetString("MapToDeliver", Encryption.EncryptString(n2.ToString()));
		}

		public static void AddCredits(int ncredits)
		{
			int n2 = GetCredits() + ncredits;
			DBConfigWrapper.Instance.SetString("MapToDeliver", Encryption.EncryptString(n2.ToString()));
		}

		public static void CleanCredits()
		{
			DBConfigWrapper.Instance.SetString("MapToDeliver", Encryption.EncryptString("0"));
		}

		/// <summary>
		/// In ITALY builds, buying MAP_1 lowers MapBoughtCount instead of raising MAP_1's counter,
		/// so MAP_1 itself stays at 0; either way GetCredits rises by one.
		/// </summary>
		public static void SetProductIsBought(PRODUCTTYPE product)
		{
			if (AppBuilded == COUNTRY.ITALY)
				if (product == PRODUCTTYPE.MAP_1) {
					RemoveOneCreditToMapBoughtCount();
					return;
				}
			var val = DBConfigWrapper.Instance.GetInt(product.ToString()) ?? 0;
			val += 1;
			DBConfigWrapper.Instance.SetInt(product.ToString(), val);
		}

		public static int GetMapBoughtCount()
		{
			return DBConfigWrapper.Instance.GetInt("MapBoughtCount") ?? 0;
		}

		/// <summary>
		/// Counters are stored under the product's enum name; a missing one counts as 0.
		/// </summary>
		public static int GetProductIsBought(PRODUCTTYPE product)
		{
			var res = DBConfigWrapper.Instance.GetInt(product.ToString());
			if (res == null) return 0;
			return res.Value;
		}

		/// <summary>
		/// Returns the first of MAP_1 to MAP_6 that has never been bought, or null once all six
		/// have been.
		/// </summary>
		public static PRODUCTTYPE? Get1MapRemainToSell()
		{
			if (GetProductIsBought(PRODUCTTYPE.MAP_1) == 0) return PRODUCTTYPE.MAP_1;
			if (GetProductIsBought(PRODUCTTYPE.MAP_2) == 0) return PRODUCTTYPE.MAP_2;
			if (GetProductIsBought(PRODUCTTYPE.MAP_3) == 0) return PRODUCTTYPE.MAP_3;
			if (GetProductIsBought(PRODUCTTYPE.MAP_4) == 0) return PRODUCTTYPE.MAP_4;
			if (GetProductIsBought(PRODUCTTYPE.MAP_5) == 0) return PRODUCTTYPE.MAP_5;
			if (GetProductIsBought(PRODUCTTYPE.MAP_6) == 0) return PRODUCTTYPE.MAP_6;
			return null;
		}


		/// <summary>
		/// Downloads the map list as JSON. Any failure, including a network error or invalid JSON,
		/// returns null rather than throwing.
		/// </summary>
		public static async Task<List<DB.MapModel>> TryGetMaps()
		{
			try {

				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(GetMaps);
				request.Method = "GET";
				request.Timeout = 13000;
				using var response = await request.GetResponseAsync();
				Stream newStream = response.GetResponseStream();
				StreamReader sr = new StreamReader(newStream);
				var result = sr.ReadToEnd();
				response.Close();
				var listrequest = JsonConvert.DeserializeObject<List<DB.MapModel>>(result);
				return listrequest;

			} catch (Exception) {
				return null;
			}
		}


		/// <summary>
		/// The dark gray and blue backgrounds share alpha 190 / 255, about 0.75.
		/// </summary>
		public static IColor GetDarkGrayBackColor()
		{
			return ColorFactory.FromRGBA(0f, 0f, 0f, 190 / 255f);
		}

		public static IColor GetBlueButtonBackColor()
		{
			var color = ColorFactory.FromRGBA(66 / 255f, 133 / 255f, 244 / 255f, 190 / 255f);

			return color;
		}

		public static IColor GetRedGraphColor()
		{
			return ColorFactory.FromArgb((byte)255, (byte)255, (byte)112, (byte)128);
		}

		public static IColor GetBlueGraphColor()
		{
			return ColorFactory.FromArgb((byte)255, (byte)92, (byte)171, (byte)255);
		}

		public static IColor GetGreenGraphColor()
		{
			return ColorFactory.FromArgb((byte)255, (byte)128, (byte)255, (byte)50);
		}

		public static IColor GetTransparentColor()
		{
			return ColorFactory.FromRGBA((byte)0, (byte)0, (byte)0, (byte)0);
		}



		/// <summary>
		/// Reads from the app bundle rather than from a map zip.
		/// </summary>
		public static byte[] getBackgroundSurface()
		{
			var zipPath = DeviceUtility.GetFileFromBundle(@"background.zip");
			return DeviceUtility.GetFileFromZip(zipPath, @"background.sfc", 0);
		}

		/// <summary>
		/// Each reader finds the map's zip through DeviceUtility and extracts one entry. Names
		/// ending in E are decrypted before return; the others are returned as stored.
		/// </summary>
		public static byte[] GetMapSfcFromZip(string Map)
		{

			var zipPath = DeviceUtility.GetMapZipFile(Map);
			var res = DeviceUtility.GetFileFromZip(zipPath, Map + @".sfcE", 0);
			res = Encryption.Decrypt(res);
			return res;


		}

		public static byte[] GetPathsFile(string Map)
		{
			var zipPath = DeviceUtility.GetMapZipFile(Map);
			var res = DeviceUtility.GetFileFromZip(zipPath, @"data.pthE", 0);
			res = Encryption.Decrypt(res);
			return res;
		}
		public static byte[] GetRaccordiFile(string Map)
		{
			var zipPath = DeviceUtility.GetMapZipFile(Map);
			var res = DeviceUtility.GetFileFromZip(zipPath, @"data.rchE", 0);
			res = Encryption.Decrypt(res);
			return res;
		}
		public static byte[] GetIncreaingDecreaingTableFromZip(string Map)
		{

			var zipPath = DeviceUtility.GetMapZipFile(Map);
			var res = DeviceUtility.GetFileFromZip(zipPath, Map + @".date", 0);
			res = Encryption.Decrypt(res);
			return res;


		}

		public static byte[] GetPathPthFromZip(string Map, string Path)
		{
			var zipPath = DeviceUtility.GetMapZipFile(Map);
			var res = DeviceUtility.GetFileFromZip(zipPath, Path + @".pthE", 0);
			res = Encryption.Decrypt(res);
			return res;
		}

		/// <summary>
		/// The tree points, the images and the sfondo textures are returned without decryption.
		/// </summary>
		public static byte[] GetTreePointsFromZip(string Map)
		{
			var zipPath = DeviceUtility.GetMapZipFile(Map);
			return DeviceUtility.GetFileFromZip(zipPath, Map + @".tpts", 0);

		}

		public static byte[] GetPathTableFromZip(string Map)
		{

			var zipPath = DeviceUtility.GetMapZipFile(Map);
			var res = DeviceUtility.GetFileFromZip(zipPath, @"PathsTable.txtE", 0);
			res = Encryption.Decrypt(res);
			return res;
		}
		public static byte[] GetRaccsTableFromZip(string Map)
		{

			var zipPath = DeviceUtility.GetMapZipFile(Map);
			var res = DeviceUtility.GetFileFromZip(zipPath, @"RaccsTable.txtE", 0);
			res = Encryption.Decrypt(res);
			return res;


		}

		public static byte[] GetSfondoTextureFromZip(string Map)
		{

			var zipPath = DeviceUtility.GetMapZipFile(Map);
			return DeviceUtility.GetFileFromZip(zipPath, @"sfondo.bmp", 54);

		}
		public static IImage GetImageFromZip(string Map, string imagefilename)
		{
			var zipPath = DeviceUtility.GetMapZipFile(Map);
			return DeviceUtility.GetImageFromZip(zipPath, imagefilename);

		}

		public static byte[] GetSfondoWhiteTextureFromZip(string Map)
		{

			var zipPath = DeviceUtility.GetMapZipFile(Map);
			return DeviceUtility.GetFileFromZip(zipPath, @"sfondowhite.bmp", 54);

		}
		public static byte[] GetSfondoTextureFromZipjpg(string Map)
		{


			var zipPath = DeviceUtility.GetMapZipFile(Map);
			return DeviceUtility.GetFileFromZip(zipPath, @"sfondosat.jpg", 54);

		}


		/// <summary>
		/// Example: id 42 gives profile42.jpg inside the LocalApplicationData folder.
		/// </summary>
		public static string GetUserTeamImageFilePath(int id)
		{
			string filenameGps = string.Format(@"profile{0}.jpg", id);
			return System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), filenameGps);
		}

		/// <summary>
		/// Posts the loaded map's id with the given scale as JSON. Exceptions are swallowed and
		/// both paths return true.
		/// </summary>
		public static async Task<bool> SendActualExaggeration(float scale)
		{
			try {
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(SetVerticalExaggeration);
				request.Method = "POST";
				request.Timeout = 13000;
				request.ContentType = "application/json";
				using (var streamWriter = new StreamWriter(request.GetRequestStream())) {
					DB.MapModel mm = new DB.MapModel() { ID = Map.ActualMap.IdMap, vTextFactor = scale };
					streamWriter.Write(JsonConvert.SerializeObject(mm));
					streamWriter.Flush();
					streamWriter.Close();
				}
				var httpResponse = await request.GetResponseAsync();

				using (var streamReader = new StreamReader(httpResponse.GetResponseStream())) {
					var result = streamReader.ReadToEnd();
					return true;
				}
			} catch (Exception) { }
			return true;
		}


		/// <summary>
		/// Copies the response into destStream in 1 MiB reads and reports the bytes read as a
		/// fraction of ContentLength. An empty url or any exception returns false, and bytes
		/// already written stay in destStream. The caller keeps ownership of destStream, which is
		/// not closed here.
		/// </summary>
		public static async Task<bool> DownloadFile(string url, Stream destStream, Action<double> SetProgress)
		{

			int BUFFER_SIZE = 1048576;
			try {
				if (string.IsNullOrEmpty(url)) {
					return false;
				}

				var webRequest = WebRequest.Create(url);

				using var response = await webRequest.GetResponseAsync();
				var max = response.ContentLength;
				var bytes = new byte[BUFFER_SIZE];
				var stream = response.GetResponseStream();

				int TOTbytesRead = 0;
				int bytesRead;
				do {
					bytesRead = await stream.ReadAsync(bytes, 0, BUFFER_SIZE);
					destStream.Write(bytes, 0, bytesRead);
					TOTbytesRead += bytesRead;
					// Also runs after the final zero-byte read, so the last report repeats the
					// full fraction.
					SetProgress.Invoke((double)TOTbytesRead / (double)max);

				} while (bytesRead > 0);
				return true;
			} catch (Exception) {
				return false;
			}
		}


		/// <summary>
		/// The body is the map id as a 4-byte BinaryWriter int followed by each point's own
		/// serialized form. Exceptions are swallowed and both paths return true.
		/// </summary>
		public static async Task<bool> SendTrack(int idmap, List<LngLat> data)
		{
			try {
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(SendTrackURL);
				request.Method = "POST";
				request.Timeout = 13000;
				request.ContentType = "multipart/form-data";
				using (var binarywriter = new BinaryWriter(request.GetRequestStream())) {
					binarywriter.Write(idmap);
					foreach (var lnglat in data)
						lnglat.Serialize(binarywriter);
					binarywriter.Flush();
					binarywriter.Close();
				}
				var httpResponse = await request.GetResponseAsync();

				using (var streamReader = new StreamReader(httpResponse.GetResponseStream())) {
					var result = streamReader.ReadToEnd();
					return true;
				}
			} catch (Exception) { }
			return true;
		}

		/// <summary>
		/// The response body must be an integer; a non-numeric body or any request failure returns
		/// null.
		/// </summary>
		public static async Task<int?> GetFreeMap()
		{
			try {
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(GetFreeMapURL);
				request.Method = "GET";
				request.Timeout = 13000;
				var httpResponse = await request.GetResponseAsync();
				using (var streamReader = new StreamReader(httpResponse.GetResponseStream())) {
					var result = streamReader.ReadToEnd();
					return Convert.ToInt32(result);
				}
			} catch (Exception) { }
			return null;
		}

		/// <summary>
		/// Each double takes 8 bytes in the machine's memory order. Example: three doubles make 24
		/// bytes and a 32-character base64 string.
		/// </summary>
		public static String DoubleArrayTobase64(double[] buffer)
		{
			var destArr = new byte[buffer.Length * 8];
			Buffer.BlockCopy(buffer, 0, destArr, 0, destArr.Length);
			return Convert.ToBase64String(destArr);
		}
	}
}
