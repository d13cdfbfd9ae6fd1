// Stand-in for the app's web server (alpinemaps.example): a small HTTP server on 127.0.0.1 that serves, from its data
// files (data/maps.json, data/TermsOfuse.html) and the maps it holds, the map catalogue (Map/GetMapsData), the map zips
// (MapsNew/<Nome>.zip), the free map (Map/GetFreeMap), the map shop pages whose buttons call the app's JS bridge
// "CSharp" (Map/ListMap, Map/ShowLiteDroid), the terms of use (Home/TermsOfuse), and Team/AccessRoomRequest, which it
// refuses: room access grants a map that someone else bought, a purchase check that no stand-in passes (as the billing
// stand-in answers unpaid). The app finds it through APP3_SERVER (ProjectUtility.Domain).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using App3.Domain;
using App3.Domain.DB;
using App3.Serializable;
using Newtonsoft.Json;

namespace Stubs
{
    /// <summary>
    /// The server's data: the catalogue rows as Map/GetMapsData gives them, and the free map's id.
    /// </summary>
    public class Catalogue
    {
        public int FreeMap { get; set; }
        public List<MapModel> Maps { get; set; }

        public static string DefaultDataDir => Path.Combine(Path.GetDirectoryName(typeof(Catalogue).Assembly.Location), "data");

        public static Catalogue Load(string dataDir)
            => JsonConvert.DeserializeObject<Catalogue>(File.ReadAllText(Path.Combine(dataDir, "maps.json")));
    }

    public sealed partial class MapServer
    {
        readonly HttpListener listener = new HttpListener();
        readonly string dataDir;
        readonly Catalogue catalogue;
        readonly Dictionary<string, byte[]> zips = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The base address, e.g. http://127.0.0.1:8080, as APP3_SERVER takes it.
        /// </summary>
        public string Url { get; }

        /// <summary>
        /// Starts serving on the port (0 picks a free one). A map zip is read from data/MapsNew/ when there is one there,
        /// else made now with the map maker.
        /// </summary>
        public static MapServer Start(int port = 0, string dataDir = null) => new MapServer(port, dataDir ?? Catalogue.DefaultDataDir);

        MapServer(int port, string dataDir)
        {
            this.dataDir = dataDir;
            catalogue = Catalogue.Load(dataDir);
            foreach (var map in catalogue.Maps)
            {
                var file = Path.Combine(dataDir, "MapsNew", map.Nome + ".zip");
                zips[map.Nome] = File.Exists(file) ? File.ReadAllBytes(file) : MapMaker.Make(map);
            }
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "MapServer" }.Start();
        }

        public void Stop() => listener.Close();

        void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var query = context.Request.QueryString;
                var path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).Trim('/');
                var route = path.ToLowerInvariant();
                byte[] zip;
                if (route == "map/getmapsdata")
                    Reply(response, "application/json", JsonConvert.SerializeObject(catalogue.Maps));
                else if (route == "map/getfreemap")
                    Reply(response, "text/plain", catalogue.FreeMap.ToString(CultureInfo.InvariantCulture));
                else if (route.StartsWith("mapsnew/") && route.EndsWith(".zip") && zips.TryGetValue(path.Substring(8, path.Length - 12), out zip))
                    Reply(response, "application/zip", zip);
                else if (route == "map/listmap")
                    Reply(response, "text/html", ListMap(query["IndexCountry"], query["lng"], query["lat"]));
                else if (route == "map/showlitedroid")
                    Reply(response, "text/html", ShowLite(query["idcountry"]));
                else if (route == "home/termsofuse")
                    Reply(response, "text/html", File.ReadAllText(Path.Combine(dataDir, "TermsOfuse.html")));
                else if (route == "team/accessroomrequest")
                    Reply(response, "application/json", "false");
                else if (route == "account/login") Login(context);
                else if (route == "login.aspx") AccountService(context);
                else if (route == "") Home(context);
                else if (route == "account/getuserinfo") UserInfo(context);
                else if (route == "account/photo") Photo(context);
                else if (route == "performance/addperformance") AddPerformance(context);
                else if (route == "performance/showperformancelite") ShowPerformance(context, query["PerformanceID"]);
                else if (route == "performance/showperformances") ShowRoomPerformances(context, query["RoomID"]);
                else if (route == "team/listuserfriends") ListUserFriends(context);
                else if (route == "team/userfriendphoto") UserFriendPhoto(context, query["userid"]);
                else if (route == "team/position") Position(context, query["RoomID"]);
                else if (route.StartsWith("gsearch/") || route == "weather/index")
                    PlacesAndWeather(route, context.Request, response);
                else
                {
                    response.StatusCode = 404;
                    Reply(response, "text/plain", "Not found: " + path);
                }
            }
            catch (Exception e)
            {
                try
                {
                    response.StatusCode = 500;
                    Reply(response, "text/plain", e.Message);
                }
                catch (Exception) { }
            }
        }

        static void Reply(HttpListenerResponse response, string contentType, string text)
            => Reply(response, contentType + "; charset=utf-8", Encoding.UTF8.GetBytes(text));

        static void Reply(HttpListenerResponse response, string contentType, byte[] body)
        {
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        /// <summary>
        /// The maps of the countries (a comma list of COUNTRY values), nearest first when the position is given (the app
        /// writes it with a decimal comma), each with Select and Download buttons, then the shop's buttons.
        /// </summary>
        string ListMap(string countries, string lng, string lat)
        {
            var wanted = (countries ?? "").Split(',').Select(c => int.Parse(c.Trim(), CultureInfo.InvariantCulture)).ToList();
            var maps = catalogue.Maps.Where(m => wanted.Contains(m.Country));
            LngLat? here = null;
            if (!string.IsNullOrEmpty(lng) && !string.IsNullOrEmpty(lat))
                here = new LngLat(ParseNumber(lng), ParseNumber(lat));
            if (here.HasValue)
                maps = maps.OrderBy(m => Distance(here.Value, m));
            var html = new StringBuilder(Header("Ski maps"));
            foreach (var m in maps)
            {
                var info = ((COUNTRY)m.Country).ToString();
                if (here.HasValue)
                    info += string.Format(CultureInfo.InvariantCulture, ", {0:0.0} km", Distance(here.Value, m) / 1000);
                if (m.ID == catalogue.FreeMap)
                    info += ", free";
                html.AppendFormat("<div class=\"map\" id=\"map{0}\"><h2>{1}</h2><p>{2}</p>\n", m.ID, WebUtility.HtmlEncode(m.NameToDisplay), info);
                html.AppendFormat("<button onclick=\"CSharp.SetMapID({0})\">Select</button>\n", m.ID);
                html.AppendFormat("<button onclick=\"CSharp.SetMapID({0});CSharp.DownloadMap()\">Download</button></div>\n", m.ID);
            }
            html.Append("<div class=\"shop\">\n<button onclick=\"CSharp.Buy1Map()\">Buy 1 map</button>\n")
                .Append("<button onclick=\"CSharp.Buy3Map()\">Buy 3 maps</button>\n")
                .Append("<button onclick=\"CSharp.BuyAllMap()\">Buy all maps</button>\n")
                .Append("<button onclick=\"CSharp.BuyPartyMap()\">Buy the party map</button>\n")
                .Append("<button onclick=\"CSharp.UseQRCode()\">Use a QR code</button>\n</div>\n</body>\n</html>\n");
            return html.ToString();
        }

        /// <summary>
        /// The maps of one country, each with a button that asks the app to download it.
        /// </summary>
        string ShowLite(string country)
        {
            int c = int.Parse(country, CultureInfo.InvariantCulture);
            var html = new StringBuilder(Header("Maps of " + (COUNTRY)c));
            foreach (var m in catalogue.Maps.Where(m => m.Country == c))
                html.AppendFormat("<div class=\"map\" id=\"map{0}\"><h2>{1}</h2>\n<button onclick=\"CSharp.Download('{0}')\">Download</button></div>\n",
                    m.ID, WebUtility.HtmlEncode(m.NameToDisplay));
            return html.Append("</body>\n</html>\n").ToString();
        }

        static string Header(string title)
            => "<!DOCTYPE html>\n<html>\n<head><meta charset=\"utf-8\"><title>" + title + "</title></head>\n<body>\n<h1>" + title + "</h1>\n";

        static double ParseNumber(string s) => double.Parse(s.Replace(',', '.'), CultureInfo.InvariantCulture);

        /// <summary>
        /// Metres from the position to the map's centre (ProjectUtility is left alone, see MapMaker.RegisterServices).
        /// </summary>
        static double Distance(LngLat here, MapModel m)
        {
            double lat = (m.NORD + m.SUD) / 2, dx = ((m.OVEST + m.EST) / 2 - here.Longitude) * Math.Cos(lat * Math.PI / 180), dy = lat - here.Latitude;
            return Math.Sqrt(dx * dx + dy * dy) * 111320;
        }
    }
}
