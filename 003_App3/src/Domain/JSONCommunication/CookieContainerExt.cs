using System;
using System.Net;

namespace App3.Domain.JSONCommunication
{
    public static class CookieContainerExt
    {
        /// <summary>
        /// Writes the names and expiry of the cookies held for the app's server to the debug log.
        /// </summary>
        public static void Log(this CookieContainer container)
        {
            foreach (Cookie cookie in container.GetCookies(new Uri(ProjectUtility.Domain)))
                System.Diagnostics.Debug.WriteLine("Cookie " + cookie.Name + " expires " + cookie.Expires);
        }
    }
}
