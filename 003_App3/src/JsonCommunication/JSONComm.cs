/*
 * Fetches the signed-in user's profile and photos over HTTP, sharing one cookie jar across all
 * requests. JSAuthenticator lazily loads that CookieContainer from a file with BinaryFormatter and
 * writes it back when it is replaced or StoreCookieContainer is called. It also caches the last
 * user profile as JSON in the project's config store. GetUserInfo refreshes that cache on success,
 * marks it unauthenticated on a 404 or 401, and otherwise falls back to it. JSInfo's photo
 * downloads reuse the same cookies and return null instead of throwing.
 */
using App3.Domain;
using App3.Domain.Models;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace App3.JsonCommunication
{
    public static class JSAuthenticator
    {
        /// <summary>
        /// Key under which the last user profile is kept in the config store through
        /// ProjectUtility.GetConfigString and SetConfigString.
        /// </summary>
        public static string UserInfo = "UserInfo";
        private static readonly int LREAD = 1024;
        /// <summary>
        /// Backing field for CookiesContainer. It stays null until first read, after which it holds
        /// the jar shared by every request here.
        /// </summary>
        private static CookieContainer _CookiesContainer;

        public static CookieContainer CookiesContainer
        {
            get
            {
                // First access tries the cookie file. If the file is missing, unreadable or does
                // not hold a CookieContainer, any exception leads to an empty container, so
                // callers never get null.
                if (_CookiesContainer == null)
                {
                    try
                    {
                        System.IO.FileStream stream =
                            System.IO.File.OpenRead(ProjectUtility.DeviceUtility.GetCookieContainerFile());
                        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter =
                            new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                        _CookiesContainer = (CookieContainer)formatter.Deserialize(stream);
                    }
                    catch (Exception)
                    {
                        _CookiesContainer = new CookieContainer();
                    }
                }

                return _CookiesContainer;
            }
            set
            {
                // Assigning a new container saves it straight away, replacing the file.
                _CookiesContainer = value;
                StoreCookieContainer();
            }
        }

        /// <summary>
        /// Replaces the jar in memory only; the file keeps the old cookies until
        /// StoreCookieContainer runs or the setter is used.
        /// </summary>
        public static void ResetCookieContainer()
        {
            _CookiesContainer = new CookieContainer();
        }

        public static void StoreCookieContainer()
        {
            // The old file is deleted first, since File.OpenWrite does not truncate and would
            // otherwise leave trailing bytes of a longer previous file. Any failure is swallowed,
            // so a save error leaves the in-memory jar in use and the file possibly gone.
            try
            {
                var path = ProjectUtility.DeviceUtility.GetCookieContainerFile();
                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }

                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter =
                    new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                System.IO.FileStream stream = System.IO.File.OpenWrite(path);
                formatter.Serialize(stream, _CookiesContainer);
                stream.Close();
            }
            catch
            {
            }
        }

        public static async Task<UserInfoViewModel> GetUserInfo()
        {
            try
            {
                // The request carries the shared cookies, and its 13000 ms timeout bounds the wait
                // for the response.
                WebRequest request = WebRequest.Create(ProjectUtility.GetUserInfoURL);
                (request as HttpWebRequest).CookieContainer = CookiesContainer;
                App3.Domain.JSONCommunication.CookieContainerExt.Log(CookiesContainer);
                request.Method = "GET";
                request.Timeout = 13000;
                using WebResponse response = await request.GetResponseAsync();
                System.IO.Stream dataStream = response.GetResponseStream();

                System.IO.StreamReader reader = new System.IO.StreamReader(dataStream);
                string result = reader.ReadToEnd();
                response.Close();

                // A successful body is parsed as a UserInfoViewModel and saved as the new cached
                // profile before it is returned.
                var user = JsonConvert.DeserializeObject<UserInfoViewModel>(result);
                StoredUserInfo = user;
                return user;
            }
            catch (WebException ex)
            {
                // Only HTTP error replies are inspected here. Timeouts, connection failures and
                // other WebException statuses fall through to the cached profile at the end.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    using HttpWebResponse response = ex.Response as HttpWebResponse;
                    if (response != null)
                    {
                        var allowedHttpStatusCodes = new[]
                        {
                            HttpStatusCode.NotFound, HttpStatusCode.Unauthorized
                        };
                        // For 404 or 401 the cached profile is kept but Authenticated is set to
                        // false and saved back, so later fallbacks also return it as signed out.
                        if (allowedHttpStatusCodes.Contains(response.StatusCode))
                        {
                            response.Close();
                            var user = StoredUserInfo;
                            user.Authenticated = false;
                            StoredUserInfo = user;
                            return user;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Fallback for every other failure: the last cached profile, or a fresh
            // UserInfoViewModel if none was stored.
            return StoredUserInfo;
        }

        /// <summary>
        /// Each get reads and parses the JSON from config anew, so the returned object is a
        /// separate instance. Changes count only after assigning it back through the setter.
        /// </summary>
        private static UserInfoViewModel StoredUserInfo
        {
            get
            {
                var config = ProjectUtility.GetConfigString(UserInfo);
                if (config != null)
                {
                    return JsonConvert.DeserializeObject<UserInfoViewModel>(config);
                }

                return new UserInfoViewModel();
            }
            set
            {
                var json = JsonConvert.SerializeObject(value);
                ProjectUtility.SetConfigString(UserInfo, json);
            }
        }
    }

    public static class JSInfo
    {
        /// <summary>
        /// Downloads the whole photo body into memory. It returns null on 404 or 401 and also on
        /// any other failure, so null does not tell the caller which case happened.
        /// </summary>
        public static async Task<byte[]> GetUserPhoto()
        {
            try
            {
                WebRequest request = WebRequest.Create(ProjectUtility.GetUserPhoto);
                (request as HttpWebRequest).CookieContainer = JSAuthenticator.CookiesContainer;
                request.Method = "GET";
                request.Timeout = 13000;
                using WebResponse response = await request.GetResponseAsync();
                System.IO.Stream dataStream = response.GetResponseStream();

                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                dataStream.CopyTo(ms);
                response.Close();

                return ms.ToArray();
            }
            catch (WebException ex)
            {
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    using HttpWebResponse response = ex.Response as HttpWebResponse;
                    if (response != null)
                    {
                        var allowedHttpStatusCodes = new[]
                        {
                            HttpStatusCode.NotFound, HttpStatusCode.Unauthorized
                        };
                        if (allowedHttpStatusCodes.Contains(response.StatusCode))
                        {
                            response.Close();
                            return null;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        public static async Task<byte[]> GetUserTeamPhoto(string userid)
        {
            try
            {
                // ProjectUtility.GetUserTeamPhoto is a format string; userid is substituted into
                // its placeholder before the request is created.
                WebRequest request = WebRequest.Create(string.Format(ProjectUtility.GetUserTeamPhoto, userid));
                (request as HttpWebRequest).CookieContainer = JSAuthenticator.CookiesContainer;
                request.Method = "GET";
                request.Timeout = 13000;
                using WebResponse response = await request.GetResponseAsync();
                System.IO.Stream dataStream = response.GetResponseStream();

                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                dataStream.CopyTo(ms);
                response.Close();

                return ms.ToArray();
            }
            catch (WebException ex)
            {
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    using HttpWebResponse response = ex.Response as HttpWebResponse;
                    if (response != null)
                    {
                        var allowedHttpStatusCodes = new[]
                            {HttpStatusCode.NotFound, HttpStatusCode.Unauthorized};
                        if (allowedHttpStatusCodes.Contains(response.StatusCode))
                        {
                            response.Close();
                            return null;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }
    }
}
