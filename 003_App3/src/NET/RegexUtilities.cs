using System.Text.RegularExpressions;

namespace App3.NET
{
    public class RegexUtilities
    {
        public static RegexUtilities Instance { get; } = new RegexUtilities();

        private static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.Compiled);

        /// <summary>
        /// One "@", no spaces, and a dot in the domain, e.g. name@host.com.
        /// </summary>
        public bool IsValidEmail(string strIn)
        {
            return !string.IsNullOrEmpty(strIn) && EmailRegex.IsMatch(strIn);
        }
    }
}
