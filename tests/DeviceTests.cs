/*
 * Checks the device identity and the live link: the device id is made once, kept in preferences
 * and sent with the OS and idiom in requests, and the link connects to the session server, reads
 * offline after Close and fails against a closed port.
 */
using Xamarin.Essentials;
using Xunit;

namespace TelsaVia.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void DeviceIdIsMadeOnceAndRequestsCarryIt()
        {
            Run.App();
            // With the preferences file gone, Preferences.Read finds no key, so the next read of
            // the id has to make a new one.
            System.IO.File.Delete(System.Environment.GetEnvironmentVariable("DEVICE_PREFERENCES"));
            var id = Config.Dev.Id;
            // A second read must give back the same id, which shows it was stored and not made
            // again.
            Assert.Equal(id, Config.Dev.Id);
            Assert.Equal(id, Preferences.Get("DEV_ID", ""));
            Assert.Equal("Android", DevInfo.os);
            Assert.Equal("Tablet", DevInfo.idiom);

            Session.username = "student";
            var request = Config.Dev.Request(true);
            Assert.Equal("student", (string)request.api_key);
            Assert.Equal(id, (string)request.device.id);
            Assert.Equal("Android", (string)request.device.os);
            Assert.Equal("Tablet", (string)request.device.idiom);
            // Only Request(true) adds the api_key member; the plain request leaves it out
            // entirely.
            Assert.False(((System.Collections.Generic.IDictionary<string, object>)Config.Dev.Request()).ContainsKey("api_key"));
            Assert.Equal(Run.Server.Api + "?key=YOUR_PHP_KEY", Config.Api());
        }

        [Fact]
        public void LiveLinkConnectsToSessionServerAndIsOfflineAfterClose()
        {
            Run.App();
            WebSocket.Close();
            Session.server = Run.Server.Socket;
            new WebSocket();
            // Constructing the link already counts as online; the server counts it only after
            // Connect, so Links is polled.
            Assert.True(WebSocket.IsOnline());
            WebSocket.Connect();
            Run.Until(() => Run.Server.Links == 1, "one link at the server");
            WebSocket.Close();
            Assert.False(WebSocket.IsOnline());
            Run.Until(() => Run.Server.Links == 0, "the link closed at the server");
            // A second Close on a closed link must not throw, since the test goes on.
            WebSocket.Close();

            // Nothing is expected to listen on this loopback port, so the connect fails and prints
            // its error.
            Session.server = "127.0.0.1:9";
            WebSocket.Connect();
            Run.Printing("WebSocket: ");
            Assert.False(WebSocket.IsOnline());
        }
    }
}
