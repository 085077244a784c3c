/*
 * Drives the student and teacher home pages. Each tile sets Session.platform and opens Home2,
 * teacher tiles go through ConnectPage first, Logout returns to Login and clears session fields,
 * and refused sign-ins show the server's message. Run.Page starts a fresh app, waits for Login's
 * texts, fills Session for the given user and sets the page on the main thread, so each block
 * starts from a known session.
 */
using TabletHost;
using TelsaVia.Pages;
using Xamarin.Forms;
using Xunit;

namespace TelsaVia.Tests
{
    public class HomeTests
    {
        [Fact]
        public void StudentTilesSignInToHome2AndLogoutClearsSession()
        {
            Run.Page(() => new HomePage());
            // The tap goes to a server that takes the request and never answers; the tablet must
            // be free within a second, and the helper waits for the failure alert once that
            // listener stops.
            Assert.True(Run.FreeWhileServerIsSilent("tap N|label: E-Book"));
            Run.Do("tap N|label: E-Book");
            Run.Showing<Home2>();
            Assert.Equal("ebook", Session.platform);
            // Home2 is shown inside a NavigationPage that becomes the main page.
            Assert.IsType<NavigationPage>(Application.Current.MainPage);

            Run.Page(() => new HomePage());
            Run.Do("tap N|label: Homework");
            Run.Showing<Home2>();
            Assert.Equal("homework", Session.platform);
            Assert.Equal(Run.Server.Socket, Session.server);

            Run.Page(() => new HomePage());
            Session.server = Run.Server.Socket;
            // A live link is opened first, so the Logout tap can be seen to close it.
            new WebSocket();
            Run.Do("tap N|button: Logout");
            Run.Showing<Login>();
            Assert.Equal("", Session.username);
            Assert.Equal("", Session.key);
            Assert.False(WebSocket.IsOnline());
        }

        [Fact]
        public void TeacherTilesConnectThenOpenHome2()
        {
            // The teacher page is wrapped in a NavigationPage because its tiles go through
            // ConnectPage before Home2.
            Run.Page(() => new NavigationPage(new HomePageTeacher()), "teacher");
            Run.Do("tap N|label: Training");
            Run.Showing<Home2>();
            Assert.Contains("== ConnectPage", Run.Printed);
            Assert.Equal("training", Session.platform);
            // Run.Page cleared classId, so this value comes from the teacher's sign-in answer.
            Assert.Equal("C-7", Session.classId);

            Run.Page(() => new NavigationPage(new HomePageTeacher()), "teacher");
            Run.Do("tap N|label: E-Book");
            Run.Showing<Home2>();
            Assert.Equal("ebook", Session.platform);

            Run.Page(() => new NavigationPage(new HomePageTeacher()), "teacher");
            Run.Do("tap N|button: Logout");
            Run.Showing<Login>();
            Assert.Equal("", Session.classId);
        }

        [Fact]
        public void OpenClassAsksFirstAndNoKeepsThePage()
        {
            Run.Page(() => new NavigationPage(new HomePageTeacher()), "teacher");
            // A class id set here stands for a class already open, which makes the tile ask before
            // going on.
            Session.classId = "C-7";
            Session.url_session_title = "Open class";
            // The {0} in the message is filled with pelsalor_label, which gives the printed
            // question "Go on to the platform?".
            Session.url_session_message = "Go on to {0}?";
            Session.url_session_ok = "Yes";
            Session.url_session_no = "No";
            Session.pelsalor_label = "the platform";
            // The "no" answer is queued before the tap, so the alert it raises takes it.
            Run.Do("answer no", "tap N|label: Training");
            Run.Printing("alert \"Open class\": \"Go on to the platform?\" [Yes|No] -> No");
            Run.Do("show");
            Assert.IsType<HomePageTeacher>(Tablet.Shown);

            // With no answer queued, the same tap goes on to Home2.
            Run.Do("tap N|label: Training");
            Run.Showing<Home2>();
            Assert.Equal("training", Session.platform);
        }

        [Fact]
        public void RefusedSignInsShowTheServersMessage()
        {
            // The user "wrong" is refused by the server with the message "Unknown user".
            Run.Page(() => new HomePage(), "wrong");
            Run.Do("tap N|label: E-Book");
            Run.Printing("alert \"error\": \"Unknown user\"");
            Run.Do("tap N|label: Homework");
            // Three pieces after the split mean the message was printed twice, once for each tile.
            Run.Until(() => Run.Printed.Split("Unknown user").Length == 3, "the homework refusal");
            Assert.IsType<HomePage>(Tablet.Shown);

            Run.Page(() => new NavigationPage(new HomePageTeacher()), "wrong");
            Run.Do("tap N|label: Training");
            Run.Printing("alert \"error\": \"Unknown user\"");
            // A refused teacher is left on ConnectPage, where a refused student stays on HomePage.
            Assert.IsType<ConnectPage>(Tablet.Shown);
        }
    }
}
