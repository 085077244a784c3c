/*
 * Checks what the app shows first and what it does on resume: the permission gate or Login,
 * depending on granted permissions, and a new Login or a reconnected live link, depending on the
 * stored address. Each test starts a fresh app with Run.App, which sets the tablet's permissions,
 * refusals and location through environment settings.
 */
using System.Linq;
using TabletHost;
using TelsaVia.Pages;
using Xunit;

namespace TelsaVia.Tests
{
    public class AppTests
    {
        [Fact]
        public void FirstPageIsLoginOnlyWithStoragePermission()
        {
            Run.App();
            Assert.IsType<Login>(Tablet.Shown);
            // An empty list grants no permission, storage included, so the gate page shows instead
            // of Login.
            Run.App("");
            Assert.IsType<ForcePermission>(Tablet.Shown);
        }

        [Fact]
        public void PermissionGateAsksForTheCameraThenContinuesToLogin()
        {
            Run.App("");
            // The Continue line still reads disabled here; matching it first makes sure the gate
            // is up before the switch is toggled.
            Run.Do("tap N|button: Continue (disabled)", "toggle N|switch: off");
            Run.Printing("Permission asked: Camera");
            Assert.Contains("switch: on", Tablet.Lines);
            Run.Do("tap N|button: Continue");
            Run.Showing<Login>();
        }

        [Fact]
        public void RefusedCameraTurnsTheSwitchOffAndGrantedLocationEnablesContinue()
        {
            // The second argument is the refused list: Location is granted and Camera refused.
            Run.App("Location", "Camera");
            Assert.Contains("button: Continue", Tablet.Lines);
            Run.Do("toggle N|switch: off");
            Run.Printing("Permission asked: Camera");
            // The refusal comes back after the ask, so the switch is polled until it returns to
            // off.
            Run.Until(() => Tablet.Lines.Contains("switch: off"), "the switch off");
        }

        [Fact]
        public void ResumeWithoutAnAddressShowsLoginElseReconnects()
        {
            Run.App();
            var first = Tablet.Shown;
            Session.currentUrl = "";
            Run.Do("resume");
            // Comparing with the first page shows that resume built a new Login rather than
            // keeping the old one.
            Run.Until(() => Tablet.Shown is Login && Tablet.Shown != first, "a new Login");

            WebSocket.Close();
            Session.currentUrl = "https://video-api.ebookplayer.example/mainPage";
            Session.server = Run.Server.Socket;
            Run.Do("resume");
            Run.Until(() => WebSocket.IsOnline(), "the live link");
            // Closing here keeps the link from reaching later tests, which run one at a time.
            WebSocket.Close();
        }
    }
}
