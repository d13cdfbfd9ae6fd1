/*
 * Sends one HTTP request with the shared sign-in cookies and gives back the reply body as text.
 * The request classes in this folder (performance, products, rooms, team positions and weather)
 * all call SendAsync and only interpret the string it returns.
 */
using App3.JsonCommunication;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace App3.Domain.JSONCommunication
{
    internal static class JsonRequest
    {
        /// <summary>
        /// GET, or POST of body as JSON, with the account's cookies. Gives the reply's text, or
        /// null on any failure.
        /// </summary>
        public static async Task<string> SendAsync(string url, object body = null)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.CookieContainer = JSAuthenticator.CookiesContainer;
                // 13000 ms is 13 seconds.
                request.Timeout = 13000;
                request.Method = "GET";
                // A body turns the GET into a POST. ContentLength has to be set before the request
                // stream is opened, and the body has to be written before GetResponseAsync is
                // called.
                if (body != null)
                {
                    byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
                    request.Method = "POST";
                    request.ContentType = "application/json";
                    request.ContentLength = data.Length;
                    using (Stream stream = await request.GetRequestStreamAsync())
                        stream.Write(data, 0, data.Length);
                }
                // A non-success HTTP status makes GetResponseAsync throw a WebException, so it
                // ends up in the catch below.
                using (var response = await request.GetResponseAsync())
                using (var reader = new StreamReader(response.GetResponseStream()))
                    return reader.ReadToEnd();
            }
            catch (Exception ex)
            {
                (ex as WebException)?.Response?.Dispose();
                // Network errors, timeouts, HTTP error statuses and JSON serialization errors all
                // give this same null, so callers can't tell them apart.
                return null;
            }
        }
    }
}
