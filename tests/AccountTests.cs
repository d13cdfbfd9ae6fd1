using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using App3.Domain;
using App3.Domain.Models;
using App3.JsonCommunication;
using App3.NET;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The account: "Account" (its label at 120,385) opens the server's login page, whose form the console submits;
    /// back on the menu the badge (bottom left) shows the user's round photo and nickname.
    /// </summary>
    [AtTheMenu]
    public class AccountTests
    {
        static AccountTests()
        {
            TheApp.Start();
        }

        static string SignIn(string password)
        {
            Assert.Contains("\"Sign in\"", string.Join("\n", TheApp.Do("tap 120 385")));
            Assert.Equal("LoginActivity", TheApp.Screen);
            return string.Join("\n", TheApp.Do("submit UserName=anna Password=" + password));
        }

        // The photo's orange and the nickname's white in the badge's strip of the frame, once CheckLogin has answered.
        static bool Badge()
        {
            TheApp.Do("wait 2000");
            var file = Path.Combine(Path.GetTempPath(), "app3-badge-" + Guid.NewGuid() + ".png");
            TheApp.Do("shot " + file);
            using (var shot = new Bitmap(file))
            {
                bool Any(int x0, int x1, Func<Color, bool> test) =>
                    Enumerable.Range(725, 40).Any(y => Enumerable.Range(x0, x1 - x0).Any(x => test(shot.GetPixel(x, y))));
                return Any(0, 30, c => c.R > 200 && c.G < 170 && c.B < 100) && Any(30, 130, c => c.GetBrightness() > 0.9f);
            }
        }

        static UserInfoViewModel Cached => Newtonsoft.Json.JsonConvert.DeserializeObject<UserInfoViewModel>(ProjectUtility.GetConfigString(JSAuthenticator.UserInfo));

        [Fact]
        public void SigningInShowsTheBadge()
        {
            Assert.Contains("Signed in as Anna", SignIn("powder7"));

            Assert.Equal("GLMainActivity", TheApp.Screen);
            Assert.True(Badge());
            Assert.Contains(".ASPXAUTH=", JSAuthenticator.CookiesContainer.GetCookieHeader(new Uri(ProjectUtility.Domain)));
        }

        [Fact]
        public void AWrongPasswordIsToldAndNothingIsStored()
        {
            JSAuthenticator.CookiesContainer = new CookieContainer();
            var file = ProjectUtility.DeviceUtility.GetCookieContainerFile();
            var stored = File.ReadAllBytes(file);

            Assert.Contains("Wrong user name or password", SignIn("powder8"));
            Assert.Equal("LoginActivity", TheApp.Screen);
            TheApp.Do("back");

            Assert.Equal("GLMainActivity", TheApp.Screen);
            Assert.Equal(stored, File.ReadAllBytes(file));
            Assert.Equal(0, JSAuthenticator.CookiesContainer.Count);
            Assert.False(Badge());
        }

        // The account service (login.aspx) answers in two parts, as a network may deliver it.
        [Fact]
        public async Task TheAccountServicesAnswerToASignInIsReadWhole()
        {
            Assert.True((await Authenticator.Login("anna", "powder7")).IsOk());
            Assert.Equal("Anna", Authenticator.GetUserName());
        }

        [Fact]
        public async Task APasswordWithAnAmpersandSignsInToTheAccountService()
        {
            Assert.True((await Authenticator.Login("carla", "sun&snow")).IsOk());
        }

        [Fact]
        public void ADecimalOfTheAccountServiceIsReadWithItsPoint()
        {
            var kv = new keyvaluecollection();
            kv.DeserializeFromString("RESULT=OK&KM=12.5");
            Assert.Equal(12.5, kv.getValueFromKeyDouble("KM"));
        }

        [Fact]
        public void TheStoredCookieKeepsTheBadgeAfterARestartUntilTheServerRefusesIt()
        {
            SignIn("powder7");
            // A new process: the cookies come from the file the sign-in stored.
            typeof(JSAuthenticator).GetField("_CookiesContainer", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            TheApp.Do("tap 120 385");
            TheApp.Do("back");
            Assert.True(Badge());

            // A session the server no longer knows: 401, and the cached user is kept as not authenticated.
            var stale = new CookieContainer();
            stale.SetCookies(new Uri(ProjectUtility.Domain), ".ASPXAUTH=ended");
            JSAuthenticator.CookiesContainer = stale;
            TheApp.Do("tap 120 385");
            TheApp.Do("back");

            Assert.False(Badge());
            Assert.False(Cached.Authenticated);
            Assert.Equal("Anna", Cached.NickName);
        }
    }
}
