/*
 * Covers the pages that play web addresses. Home2 builds its address from the platform and key,
 * keeps the current address in Session, holds and checks the live link, and handles the main-page,
 * logout and dropped-link cases; the portal, workspace, web player and terms pages are checked by
 * what they print and show. The Home2 helper runs inside Run.Page's main-thread call and sets
 * Session before building the page, so the constructor sees those values.
 */
using System.Linq;
using TabletHost;
using TelsaVia.Pages;
using Xamarin.Forms;
using Xunit;

namespace TelsaVia.Tests
{
    public class PlayerTests
    {
        /// <summary>
        /// The ebook platform plays this prefix followed by the key.
        /// </summary>
        const string Player = "https://video-api.ebookplayer.example/auto-login/";

        /// <summary>
        /// Also stores the page in StaticPage.home, the field the other code reads as the home
        /// page.
        /// </summary>
        static void Home2(string platform)
        {
            Run.Page(() =>
            {
                Session.platform = platform;
                Session.key = "K1";
                Session.loginType = "online";
                StaticPage.home = new Home2();
                return new NavigationPage(StaticPage.home);
            });
        }

        [Fact]
        public void Home2PlaysThePlatformAndHoldsTheLiveLink()
        {
            // Closing any link left by earlier tests means the server's link count starts from
            // this test's link.
            WebSocket.Close();
            Home2("homework");
            Run.Printing("web: https://video-api.ebookplayer.example/auto-login-homework/K1");

            Home2("ebook");
            Run.Printing("spinner");
            Run.Until(() => Session.currentUrl == Player + "K1", "the stored address");
            Run.Until(() => WebSocket.IsOnline() && Run.Server.Links == 1, "the live link");

            // Typing an address into the web view moves Session.currentUrl to it; back then
            // returns to the earlier address while Home2 stays shown.
            Run.Do("type N https://video-api.ebookplayer.example/book/7|web:");
            Run.Until(() => Session.currentUrl.EndsWith("/book/7"), "the book");
            Run.Do("back");
            Run.Until(() => Session.currentUrl == Player + "K1", "the address before");
            Assert.IsType<Home2>(Tablet.Shown);
        }

        [Fact]
        public void LogoutAddressClearsSessionAndMainPageReloadsOnceWithCache()
        {
            Home2("ebook");
            const string main = "https://video-api.ebookplayer.example/mainPage/v3/mainpage.php";
            Run.Do("type N " + main + "|web:");
            // The first visit to the main page is reloaded with "?cache".
            Run.Printing("web: " + main + "?cache");
            Run.Do("type N " + main + "|web:");
            Run.Until(() => Session.currentUrl == main, "the main page again");
            Run.Do("show");
            // The second visit is not reloaded, so "?cache" shows on one line only.
            Assert.Single(Run.Printed.Split('\n'), line => line.Contains("?cache"));

            Run.Until(() => WebSocket.IsOnline(), "the live link");
            Run.Do("type N " + main + "?logout|web:");
            Run.Showing<Login>();
            Assert.Equal("", Session.key);
            Assert.Equal("", Session.currentUrl);
            Assert.False(WebSocket.IsOnline());
            // The link's checks stop with it.
            System.Threading.Thread.Sleep(3500);
            Assert.DoesNotContain("Connection Closed", Run.Printed);
        }

        [Fact]
        public void DroppedLinkShowsLostConnectionUntilReconnected()
        {
            // Home2 pages of earlier tests check the link too: once it is closed they stop within
            // two rounds of their checks, and only this test's Home2 goes on checking.
            WebSocket.Close();
            System.Threading.Thread.Sleep(6500);
            Home2("homework");
            Run.Until(() => WebSocket.IsOnline(), "the live link");
            Run.Server.DropLinks();
            // The server dropping the link makes Home2 open the lost-connection page.
            Run.Showing<LostConnection>();
            System.Threading.Thread.Sleep(3500);
            // Although the checks go on, the drop is printed only once.
            Assert.Single(Run.Printed.Split('\n'), line => line == "Connection Closed");

            // Back only retries: while the link can't be made the page stays.
            var server = Session.server;
            // An address with no listener makes the retry on back fail and print its error.
            Session.server = "ws://127.0.0.1:9/socket";
            Run.Do("back");
            Run.Printing("WebSocket: ");
            Run.Do("show");
            Assert.IsType<LostConnection>(Tablet.Shown);
            Session.server = server;
            Run.Do("tap N|button: Reconnect");
            Run.Showing<Home2>();
            Assert.True(WebSocket.IsOnline());
            Assert.True(Pages.Home2.StartAlready);
            // The empty modal stack shows that the lost-connection page is gone again.
            Assert.Empty(Application.Current.MainPage.Navigation.ModalStack);
        }

        [Fact]
        public void PortalPageSignsInWithKeyAndLanguageAndLogsOut()
        {
            Run.Page(() =>
            {
                Session.key = "K2";
                Session.language = "ar";
                return new Home();
            });
            // The portal address carries both the key and the language set above.
            Run.Printing("web: https://video-api.ebookportal.example/auto-login/K2/language=ar");
            Run.Do("type N https://video-api.ebookportal.example/?logout|web:");
            Run.Showing<Login>();
            Assert.Equal("", Session.key);
        }

        [Fact]
        public void WorkspaceLogoutAsksAndNoKeepsThePage()
        {
            Run.Page(() => new HomeTest());
            Run.Printing("web: https://workspace.example/workspace/Canvas/index.html");
            Run.Printing("spinner");
            // "no" answers the logout question, and "show" prints the page that stays.
            Run.Do("answer no", "tap N|label: Logout", "show");
            Assert.IsType<HomeTest>(Tablet.Shown);
            Assert.DoesNotContain("Logout error", Run.Printed);
            // With no answer queued, the second tap logs out and clears the username.
            Run.Do("tap N|label: Logout");
            Run.Showing<Login>();
            Assert.Equal("", Session.username);
        }

        [Fact]
        public void WebPlayerPlaysTheAddress()
        {
            Run.Page(() => new WebPlayer("https://player.example/room/1"));
            Run.Printing("web: https://player.example/room/1");
            // The page's view is the one kept in the static WebPlayer.WebRtcView.
            Assert.Same(WebPlayer.WebRtcView, Run.Find<XFWVWebRTC>(view => true));
        }

        [Fact]
        public void TermsPageScrollsTheTermsAddress()
        {
            Run.Page(() => new TermsPage());
            Run.Printing("web: https://www.learning-centre.example/page/35/0/terms-conditions");
            // The terms page's content is a ScrollView, so the terms can be scrolled.
            Assert.IsType<ScrollView>(((ContentPage)Tablet.Shown).Content);
        }
    }
}
