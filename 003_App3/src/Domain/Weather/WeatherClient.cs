using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using App3.Domain.JSONCommunication;

namespace App3.Domain.Weather
{
    public static class WeatherClient
    {
        /// <summary>
        /// The weather at the map, or null on failure.
        /// </summary>
        public static async Task<WeatherModel> AskWeather(int mapId)
        {
            var result = await JsonRequest.SendAsync(string.Format(ProjectUtility.WeatherURL, mapId));
            try
            {
                return result == null ? null : JsonConvert.DeserializeObject<WeatherModel>(result);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public class WeatherModel
    {
        public List<WeatherItem> weather { get; set; } = new List<WeatherItem>();
        public WeatherMain main { get; set; }
        public WeatherSys sys { get; set; }
    }

    public class WeatherItem
    {
        /// <summary>
        /// Icon code such as "01d"; the app shows the bundled "w01d.png".
        /// </summary>
        public string icon { get; set; }
    }

    public class WeatherMain
    {
        /// <summary>
        /// Degrees Celsius.
        /// </summary>
        public double temp { get; set; }
    }

    public class WeatherSys
    {
        public DateTime Sunrise { get; set; }
        public DateTime Sunset { get; set; }
    }
}
