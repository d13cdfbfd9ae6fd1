// Stand-in for the app's sign-in service on its web server: the login page (Account/Login, a form posting UserName and
// Password, checked against data/users.txt; a match gets a session cookie and is sent to the home page), and for that
// cookie Account/GetUserInfo and Account/Photo (401 without it). Sessions last as long as the server runs.
// Also the account service the app posts forms to (login.aspx, Authenticator): its Login action.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;

namespace Stubs
{
    public sealed partial class MapServer
    {
        const string SessionCookie = ".ASPXAUTH";
        readonly Dictionary<string, string[]> sessions = new Dictionary<string, string[]>();

        /// <summary>
        /// The form; its post signs in a user of the users file, or shows the form again saying why not.
        /// </summary>
        void Login(HttpListenerContext context)
        {
            var request = context.Request;
            var error = "";
            if (request.HttpMethod == "POST")
            {
                var form = System.Web.HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
                var user = File.ReadAllLines(Path.Combine(dataDir, "users.txt")).Where(l => !l.StartsWith("#")).Select(l => l.Split(' '))
                    .FirstOrDefault(u => u.Length == 4 && u[0] == form["UserName"] && u[1] == form["Password"]);
                if (user != null)
                {
                    var session = Guid.NewGuid().ToString("N");
                    lock (sessions)
                        sessions[session] = user;
                    context.Response.AppendHeader("Set-Cookie", SessionCookie + "=" + session + "; path=/; HttpOnly");
                    context.Response.Redirect(Url + "/");
                    context.Response.Close();
                    return;
                }
                error = "<p class=\"error\">Wrong user name or password.</p>\n";
            }
            Reply(context.Response, "text/html", Header("Sign in") + error + "<form method=\"post\" action=\"/Account/Login\">\n" +
                "<input name=\"UserName\" placeholder=\"User name\">\n<input type=\"password\" name=\"Password\" placeholder=\"Password\">\n" +
                "<button type=\"submit\">Sign in</button>\n</form>\n</body>\n</html>\n");
        }

        /// <summary>
        /// The account service: a form whose Action is Login, with a user's name as [Mail] and their Password, is answered
        /// OK with a session, the user's ID and nickname; any other form NOTVALID. The answer is its length (big-endian)
        /// and its ASCII text, sent in two parts as a network may deliver it.
        /// </summary>
        void AccountService(HttpListenerContext context)
        {
            var form = System.Web.HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
            var users = Users.ToList();
            var user = users.FirstOrDefault(u => form["Action"] == "Login" && u[0] == form["[Mail]"] && u[1] == form["Password"]);
            var text = System.Text.Encoding.ASCII.GetBytes(user == null ? "RESULT=NOTVALID"
                : "RESULT=OK&[Session]=" + Guid.NewGuid().ToString("N") + "&ID=" + (users.IndexOf(user) + 1) + "&[Name]=" + user[2]);
            var response = context.Response;
            response.ContentLength64 = 4 + text.Length;
            response.OutputStream.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(text.Length)), 0, 4);
            response.OutputStream.Write(text, 0, text.Length / 2);
            response.OutputStream.Flush();
            System.Threading.Thread.Sleep(200);
            response.OutputStream.Write(text, text.Length / 2, text.Length - text.Length / 2);
            response.Close();
        }

        /// <summary>
        /// The home page, naming the signed-in user.
        /// </summary>
        void Home(HttpListenerContext context)
        {
            var user = SignedIn(context.Request);
            Reply(context.Response, "text/html", Header("Alpine maps") + (user == null ? "" : "<p>Signed in as " + WebUtility.HtmlEncode(user[2]) + "</p>\n") + "</body>\n</html>\n");
        }

        void UserInfo(HttpListenerContext context)
        {
            var user = SignedIn(context.Request);
            if (user == null)
                Unauthorized(context.Response);
            else
                Reply(context.Response, "application/json", JsonConvert.SerializeObject(new { Authenticated = true, NickName = user[2] }));
        }

        void Photo(HttpListenerContext context)
        {
            var user = SignedIn(context.Request);
            if (user == null)
                Unauthorized(context.Response);
            else
                Reply(context.Response, "image/png", File.ReadAllBytes(Path.Combine(dataDir, user[3])));
        }

        /// <summary>
        /// The users file's row of the request's session cookie, or null.
        /// </summary>
        string[] SignedIn(HttpListenerRequest request)
        {
            var cookie = request.Cookies[SessionCookie];
            lock (sessions)
                return cookie != null && sessions.TryGetValue(cookie.Value, out var user) ? user : null;
        }

        static void Unauthorized(HttpListenerResponse response)
        {
            response.StatusCode = 401;
            Reply(response, "text/plain", "Not signed in");
        }
    }
}
