// Stand-in for the app's web server's performance and team services, for the signed-in user (401 without): runs
// published by the app (Performance/AddPerformance) and their pages (Performance/ShowPerformanceLite, with the button
// that hands the page's link to the app's ShareURL; Performance/ShowPerformances, the latest run of each member of a
// room), the team page (Team/ListUserFriends: friends are the other users of data/users.txt, rooms those of
// data/rooms.txt the user is in; its buttons call the app's JS bridge), friends' photos (Team/UserFriendPhoto) and
// Team/Position, which keeps the last position of each user of a room (POST) and gives back the others' (GET).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using App3.Serializable;
using Newtonsoft.Json;

namespace Stubs
{
    public sealed partial class MapServer
    {
        class Performance { public string User; public int MapID; public Dictionary<string, double> Performances; }

        readonly Dictionary<string, Performance> performances = new Dictionary<string, Performance>();
        readonly Dictionary<string, Dictionary<string, LngLat>> positions = new Dictionary<string, Dictionary<string, LngLat>>();

        string[][] Users => Lines("users.txt");

        // id, name, member user names
        string[][] Rooms => Lines("rooms.txt");

        string[][] Lines(string file) => File.ReadAllLines(Path.Combine(dataDir, file)).Where(l => l.Length > 0 && !l.StartsWith("#")).Select(l => l.Split(' ')).ToArray();

        static T Body<T>(HttpListenerRequest request) => JsonConvert.DeserializeObject<T>(new StreamReader(request.InputStream).ReadToEnd());

        void AddPerformance(HttpListenerContext context)
        {
            var user = SignedIn(context.Request);
            if (user == null)
            {
                Unauthorized(context.Response);
                return;
            }
            var performance = Body<Performance>(context.Request);
            performance.User = user[0];
            var id = Guid.NewGuid().ToString("N");
            lock (performances)
                performances[id] = performance;
            Reply(context.Response, "text/plain", id);
        }

        string Figures(Performance p)
        {
            var map = catalogue.Maps.FirstOrDefault(m => m.ID == p.MapID);
            return "<h2>" + WebUtility.HtmlEncode(Users.First(u => u[0] == p.User)[2] + ", " + map?.NameToDisplay) + "</h2>\n<table>\n"
                + string.Concat(p.Performances.Select(f => "<tr><td>" + f.Key + "</td><td>" + Math.Round(f.Value, 2) + "</td></tr>\n")) + "</table>\n";
        }

        void ShowPerformance(HttpListenerContext context, string id)
        {
            Performance p;
            lock (performances)
                performances.TryGetValue(id ?? "", out p);
            if (p == null)
            {
                context.Response.StatusCode = 404;
                Reply(context.Response, "text/plain", "No performance " + id);
                return;
            }
            Reply(context.Response, "text/html", Header("My performance") + Figures(p)
                + "<button onclick=\"CSharp.ShareURL('" + context.Request.Url + "')\">Share</button>\n</body>\n</html>\n");
        }

        void ShowRoomPerformances(HttpListenerContext context, string roomid)
        {
            var room = Rooms.FirstOrDefault(r => r[0] == roomid);
            if (SignedIn(context.Request) == null || room == null)
            {
                Unauthorized(context.Response);
                return;
            }
            var html = new StringBuilder(Header("Team " + room[1]));
            lock (performances)
                foreach (var member in room.Skip(2))
                {
                    var p = performances.Values.LastOrDefault(x => x.User == member);
                    html.Append(p == null ? "<p>" + member + ": no runs yet</p>\n" : Figures(p));
                }
            Reply(context.Response, "text/html", html.Append("</body>\n</html>\n").ToString());
        }

        void ListUserFriends(HttpListenerContext context)
        {
            var user = SignedIn(context.Request);
            if (user == null)
            {
                Reply(context.Response, "text/html", Header("Team") + "<p>Sign in to choose your team.</p>\n</body>\n</html>\n");
                return;
            }
            var query = context.Request.QueryString;
            var shown = (query["checkedUsers"] ?? "").Split(new[] { '+', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var html = new StringBuilder(Header("Team"));
            html.Append("<script>var listuserfriends = { AddFriend: function () { document.getElementById('qr').hidden = false; } };\n")
                .Append("function show() { var users = []; document.querySelectorAll('input:checked').forEach(function (c) { users.push({ TeamUserID: c.id, TeamUserName: c.value }); });")
                .Append(" CSharp.SetVisibleUsers(JSON.stringify(users)); }</script>\n<h2>Friends</h2>\n");
            foreach (var friend in Users.Where(u => u[0] != user[0]))
                html.AppendFormat("<label><input type=\"checkbox\" id=\"{0}\" value=\"{1}\"{2}> {1}</label>\n", friend[0], friend[2], shown.Contains(friend[2]) ? " checked" : "");
            html.Append("<button onclick=\"show()\">Show on the map</button>\n<h2>Rooms</h2>\n");
            foreach (var room in Rooms.Where(r => r.Skip(2).Contains(user[0])))
                html.AppendFormat("<button onclick=\"CSharp.SetSelectedRoomID('{0}')\">{1}{2}</button>\n", room[0], room[1], room[0] == query["selectedRoomID"] ? " (chosen)" : "");
            html.AppendFormat("<h2>Share my position</h2>\n<button onclick=\"CSharp.SetShareMyPosition('{0}')\">{1}</button>\n",
                query["sharepos"] == "1" ? "false" : "true", query["sharepos"] == "1" ? "Stop sharing" : "Share");
            html.Append("<button onclick=\"CSharp.ShowNewNewUserQR()\">Add a friend</button>\n<p id=\"qr\" hidden>Show this code to your friend: " + user[0] + "</p>\n");
            Reply(context.Response, "text/html", html.Append("</body>\n</html>\n").ToString());
        }

        void UserFriendPhoto(HttpListenerContext context, string userid)
        {
            var friend = Users.FirstOrDefault(u => u[0] == userid);
            if (SignedIn(context.Request) == null || friend == null)
                Unauthorized(context.Response);
            else
                Reply(context.Response, "image/png", File.ReadAllBytes(Path.Combine(dataDir, friend[3])));
        }

        void Position(HttpListenerContext context, string roomid)
        {
            var user = SignedIn(context.Request);
            if (user == null)
            {
                Unauthorized(context.Response);
                return;
            }
            lock (positions)
            {
                if (!positions.TryGetValue(roomid ?? "", out var room))
                    positions[roomid ?? ""] = room = new Dictionary<string, LngLat>();
                if (context.Request.HttpMethod == "POST")
                {
                    room[user[0]] = Body<LngLat>(context.Request);
                    Reply(context.Response, "application/json", "true");
                }
                else
                    Reply(context.Response, "application/json", JsonConvert.SerializeObject(room.Where(p => p.Key != user[0]).Select(p => new
                    {
                        User = new { TeamUserID = p.Key, TeamUserName = Users.First(u => u[0] == p.Key)[2] },
                        Position = p.Value
                    })));
            }
        }
    }
}
