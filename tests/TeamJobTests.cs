using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using App3.Domain;
using App3.Domain.GLExtension;
using App3.Domain.Intefaces;
using App3.Domain.Models;
using App3.Domain.sqlite;
using App3.Domain.Team;
using App3.Domain.Views;
using App3.Droid.GLViews;
using App3.Serializable;
using GLRendering.GLComponents;
using MvvmCross;
using Newtonsoft.Json;
using Stubs;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The team: the map's add-user button opens the team screen, whose page chooses a friend, the room and sharing;
    /// back on the map the friend's position on the server shows as their marker, this device's positions go to the
    /// server with a notification whose Stop ends it, and leaving the map disconnects.
    /// </summary>
    [AtTheMenu]
    public class TeamJobTests
    {
        // The positions of room 1 (data/rooms.txt: anna and bob).
        const string Room = "/Team/Position?RoomID=1";

        [Fact]
        public async Task AFriendsPositionShowsAsTheirMarkerMineReachesTheServerAndExitDisconnects()
        {
            TheApp.Do("tap 120 385");
            Assert.Contains("Signed in as Anna", string.Join("\n", TheApp.Do("submit UserName=anna Password=powder7")));
            var gps = Mvx.IoCProvider.Resolve<ILocationManager>();
            var had = new ConcurrentQueue<LngLat>();     // this device's positions (the demo's simulated ones)
            EventHandler<LocationUpdatedEventArgs> record = (s, e) => had.Enqueue(e.Location);
            gps.LocationUpdated += record;
            TheApp.OpenMap(grant: true);
            var map = (GLMapController)TheApp.Field(DeviceConsole.CurrentActivity, "mapController");
            var view = (MapMultirenderSurfaceView)TheApp.Field(DeviceConsole.CurrentActivity, "mGLView");
            var gls = (GL3DSurfaceShadowsEx)TheApp.Field(map, "gls");

            TheApp.Tap((GLBase)TheApp.Field(TheApp.Field(map, "GLSelectedPathInfo"), "buttonadduser"));
            Assert.True(TheApp.Until(() => TheApp.Screen == "TeamSelectionActivity"));
            TheApp.Do("js SetVisibleUsers [{\"TeamUserID\":\"bob\",\"TeamUserName\":\"Bob\"}]");
            TheApp.Do("js SetSelectedRoomID 1");
            TheApp.Do("js SetShareMyPosition true");
            int shared = DeviceConsole.Lines.Count;
            TheApp.Do("back");
            Assert.True(TheApp.Until(() => TheApp.Screen == "GLMapActivity"));
            const string Notification = "notification: 3DSkitracks - Your position is shared with the room  [1] Stop";
            Assert.True(TheApp.Until(() => DeviceConsole.Lines.Skip(shared).Contains(Notification)));

            // Bob, the room's other member, as his app talks to the server: signed in, then his position.
            var bob = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
            await bob.PostAsync(TheApp.Server.Url + "/Account/Login", new FormUrlEncodedContent(new Dictionary<string, string> { ["UserName"] = "bob", ["Password"] = "snow42" }));
            // 3/10 of the map (11.84..11.91 E) to the east, 6/10 (46.52..46.47 N) to the south.
            await bob.PostAsync(TheApp.Server.Url + Room, new StringContent(JsonConvert.SerializeObject(new LngLat(11.861, 46.49)), Encoding.UTF8, "application/json"));
            var markers = (GLTeamUserMarker)TheApp.Field(map, "teamUserMarker");
            GL2DButtonAndPosition marker = null;
            Assert.True(TheApp.Until(() => (marker = markers.Markers.SingleOrDefault()) != null && marker.Position != null && view.ListGLBases.Contains(marker) && marker.Visible));
            var d = gls.DestinationMap;
            Assert.Equal(d.Left + 0.3f * d.Width, marker.Position.X, 3);
            Assert.Equal(d.Top + 0.6f * d.Height, marker.Position.Y, 3);
            // Drawn centred where that point of the map is on the screen.
            var at = view.GetScreenCoordinatesFrom3DPosition(marker.Position, gls);
            Assert.True(TheApp.Until(() => Math.Abs(marker.Destination.X + marker.Destination.Width / 2 - at.X) < 0.01 && Math.Abs(marker.Destination.Y + marker.Destination.Height / 2 - at.Y) < 0.01));

            // Anna's position as Bob's app gets it: one this device had.
            var shape = new[] { new { User = new { TeamUserID = "" }, Position = default(LngLat) } };
            IEnumerable<LngLat> Annas() => JsonConvert.DeserializeAnonymousType(bob.GetStringAsync(TheApp.Server.Url + Room).Result, shape)
                .Where(p => p.User.TeamUserID == "anna").Select(p => p.Position);
            Assert.True(TheApp.Until(() => Annas().Any(had.Contains)));

            // The notification's Stop: the service disconnects and the server has no more of this device's positions.
            int stopped = DeviceConsole.Lines.Count;
            TheApp.Do("notification 1");
            var service = Mvx.IoCProvider.Resolve<ITeamLocationService>();
            Assert.True(TheApp.Until(() => DeviceConsole.Lines.Skip(stopped).Contains("notification removed: 3DSkitracks") && TheApp.Field(service, "receiving") == null));
            int count = had.Count;
            Assert.True(TheApp.Until(() => had.Count > count));
            var last = Annas().Single();
            count = had.Count;
            Assert.True(TheApp.Until(() => had.Count > count + 1));
            Assert.Equal(last, Annas().Single());
            gps.LocationUpdated -= record;

            // Shared again on coming back from the team screen, until the map is left.
            TheApp.Tap((GLBase)TheApp.Field(TheApp.Field(map, "GLSelectedPathInfo"), "buttonadduser"));
            Assert.True(TheApp.Until(() => TheApp.Screen == "TeamSelectionActivity"));
            shared = DeviceConsole.Lines.Count;
            TheApp.Do("back");
            Assert.True(TheApp.Until(() => DeviceConsole.Lines.Skip(shared).Contains(Notification) && TheApp.Field(service, "receiving") != null));
            int from = DeviceConsole.Lines.Count;
            TheApp.Do("back");
            Assert.True(TheApp.Until(() => DeviceConsole.Lines.Skip(from).Any(l => l.Contains("Do you want to exit from the map?"))));
            TheApp.Do("dialog 1");
            Assert.True(TheApp.Until(() => TheApp.Screen == "GLMainActivity" && DeviceConsole.Lines.Skip(from).Contains("notification removed: 3DSkitracks")));
            Assert.Null(TheApp.Field(service, "receiving"));
            Assert.DoesNotContain(((Delegate)TheApp.Field(gps, "LocationUpdated"))?.GetInvocationList() ?? new Delegate[0], h => h.Target == service);
            // Not left to the maps of later tests: no sharing, no friend shown.
            ProjectUtility.SetConfigBool(ConfigurationHelper.SHAREMYPOSITION, false);
            DBTeamUserWrapper.Instance.UpdateDBAll(new[] { DBTeamUserTableHelper.COLUMN_NAME_Visible }, new object[] { false });
        }
    }
}
