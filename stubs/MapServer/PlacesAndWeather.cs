// Stand-in for the app's web server, its places and weather part: GSearch/index (the places of one kind within
// PlacesRadius of a map, nearest first, from data/places.json), GSearch/GetPlaceDetail (one place by its IntID),
// GSearch/GooglePlaceDetail (the place's page, whose button calls the app's JS bridge "CSharp"), and Weather/index
// (the weather at a map, from data/weather-<map id>.json).
using System;
using System.IO;
using System.Linq;
using System.Net;
using App3.Domain.Models;
using App3.Serializable;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public sealed partial class MapServer
    {
        const double PlacesRadius = 10000;

        void PlacesAndWeather(string route, HttpListenerRequest request, HttpListenerResponse response)
        {
            var places = JArray.Parse(File.ReadAllText(Path.Combine(dataDir, "places.json")));
            var weather = Path.Combine(dataDir, "weather-" + request.QueryString["MapID"] + ".json");
            if (route == "gsearch/index")
            {
                var ask = JsonConvert.DeserializeObject<GoogleRequestModel>(new StreamReader(request.InputStream).ReadToEnd());
                var map = catalogue.Maps.First(m => m.ID == ask.MapID);
                var found = places.Where(p => Enum.Parse(typeof(GoogleRequestType), (string)p["type"]).Equals(ask.GoogleRequestType))
                    .Select(p => new { p, d = Distance(new LngLat((double)p["geometry"]["location"]["lng"], (double)p["geometry"]["location"]["lat"]), map) })
                    .Where(x => x.d <= PlacesRadius).OrderBy(x => x.d).Select(x => x.p).ToList();
                Reply(response, "application/json", JsonConvert.SerializeObject(new { html_attributions = new object[0], results = found, status = found.Count > 0 ? "OK" : "ZERO_RESULTS" }));
            }
            else if (route == "gsearch/getplacedetail")
            {
                var id = JsonConvert.DeserializeObject<PlaceDetailModel>(new StreamReader(request.InputStream).ReadToEnd()).ID;
                var place = places.FirstOrDefault(p => (int)p["IntID"] == id);
                Reply(response, "application/json", JsonConvert.SerializeObject(new { result = place, status = place != null ? "OK" : "NOT_FOUND" }));
            }
            else if (route == "gsearch/googleplacedetail" && places.FirstOrDefault(p => (string)p["IntID"] == request.QueryString["ID"]) is JToken place)
                Reply(response, "text/html", Header(WebUtility.HtmlEncode((string)place["name"])) + string.Format("<p>{0}</p>\n<p>Rating: {1}</p>\n<button onclick=\"CSharp.ShowDetailOnMap()\">Show on map</button>\n</body>\n</html>\n",
                    WebUtility.HtmlEncode((string)place["vicinity"]), place["rating"]));
            else if (route == "weather/index" && File.Exists(weather))
                Reply(response, "application/json", File.ReadAllText(weather));
            else
            {
                response.StatusCode = 404;
                Reply(response, "text/plain", "Not found: " + route);
            }
        }
    }
}
