/*
 * Sends place-search and place-detail queries to remote endpoints as JSON POST bodies and turns
 * the JSON replies into PlacesRootObject instances. Both methods follow the same path. They
 * serialize the request model, write its UTF-8 bytes synchronously to the request stream, await
 * the response, read it fully into a string and deserialize it. Any exception along that path is
 * caught and the method returns null, so callers must treat null as failure.
 */
using App3.Models;
using System;

using System.Net;

using System.Text;
using System.Threading.Tasks;

using System.IO;
using Newtonsoft.Json;

using App3.Domain;
using App3.Domain.Models;

namespace App3.GoogleSearch
{
    public abstract class GSearch
    {
        #region methods

        /// <summary>
        /// The endpoint comes from ProjectUtility.SearchPlaces. ContentLength is set from the
        /// encoded byte count, which must equal the number of bytes written to the request stream.
        /// </summary>
        public static async Task<PlacesRootObject> SearchForPlaces(GoogleRequestModel GoogleRequestModel)
        {
            try
            {
                System.Net.WebRequest request = System.Net.WebRequest.Create(ProjectUtility.SearchPlaces);
                string postData = Newtonsoft.Json.JsonConvert.SerializeObject(GoogleRequestModel);
                byte[] data = Encoding.UTF8.GetBytes(postData);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.ContentLength = data.Length;
                // Timeout is in milliseconds, so 13000 means 13 seconds.
                request.Timeout = 13000;
                using (Stream streamw = request.GetRequestStream())
                {
                    streamw.Write(data, 0, data.Length);
                }
                using var response = await request.GetResponseAsync();
                Stream newStream = response.GetResponseStream();
                StreamReader sr = new StreamReader(newStream);
                string result = sr.ReadToEnd();
                response.Close();
                PlacesRootObject placesroot = Newtonsoft.Json.JsonConvert.DeserializeObject<PlacesRootObject>(result);
                return placesroot;

            }
            catch (Exception e)
            {

            }
            // Reached only after an exception. That includes the WebException that
            // GetResponseAsync throws for HTTP error status codes and any JSON parse error.
            return null;
        }
        /// <summary>
        /// Same flow as SearchForPlaces, but posts the PlaceDetailModel to
        /// ProjectUtility.GetPlaceDetail; the reply is still deserialized into PlacesRootObject.
        /// </summary>
        public static async Task<PlacesRootObject> GetPlaceDetail(PlaceDetailModel PlaceDetailModel)
        {
            try
            {
                System.Net.WebRequest request = System.Net.WebRequest.Create(ProjectUtility.GetPlaceDetail);
                string postData = Newtonsoft.Json.JsonConvert.SerializeObject(PlaceDetailModel);
                byte[] data = Encoding.UTF8.GetBytes(postData);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.ContentLength = data.Length;
                request.Timeout = 13000;
                using (Stream streamw = request.GetRequestStream())
                {
                    streamw.Write(data, 0, data.Length);
                }
                using var response = await request.GetResponseAsync();
                Stream newStream = response.GetResponseStream();
                StreamReader sr = new StreamReader(newStream);
                string result = sr.ReadToEnd();
                response.Close();
                PlacesRootObject placesroot = Newtonsoft.Json.JsonConvert.DeserializeObject<PlacesRootObject>(result);
                return placesroot;

            }
            catch (Exception e)
            {

            }
            return null;
        }

        #endregion methods
    }
}
