using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Server;
using TabletHost;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelsaVia.Tests
{
    /// <summary>
    /// Starts the app on the stand-in tablet against the school's server, run in this process, and
    /// drives it as a user would.
    /// </summary>
    static class Run
    {
        static StringWriter printed;
        static TextWriter writer;
        static SchoolServer server;

        public static SchoolServer Server
        {
            get
            {
                if (server == null)
                {
                    var free = new TcpListener(IPAddress.Loopback, 0);
                    free.Start();
                    var port = ((IPEndPoint)free.LocalEndpoint).Port;
                    free.Stop();
                    server = new SchoolServer(port);
                }
                return server;
            }
        }

        /// <summary>
        /// A new app on a tablet that has the given permissions and a last known location.
        /// </summary>
        public static void App(string permissions = "Storage,Camera,Microphone", string refused = null, string api = null)
        {
            Environment.SetEnvironmentVariable("DEVICE_PERMISSIONS", permissions);
            Environment.SetEnvironmentVariable("DEVICE_REFUSED", refused);
            Environment.SetEnvironmentVariable("DEVICE_LOCATION", "1.35,103.8");
            Environment.SetEnvironmentVariable("DEVICE_LOCATION_CACHED", null);
            Environment.SetEnvironmentVariable("TELSAVIA_SERVER", api ?? Server.Api);
            Environment.SetEnvironmentVariable("DEVICE_PREFERENCES", Path.Combine(Path.GetTempPath(), "telsavia-tests-preferences"));
            printed = new StringWriter();
            writer = TextWriter.Synchronized(printed);
            Console.SetOut(writer);
            Tablet.Start();
        }

        /// <summary>
        /// A new app showing the page made on the main thread, with a student signed in.
        /// </summary>
        public static void Page(Func<Page> page, string user = "student")
        {
            App();
            // The first Login's language answer, which sets Session's texts, is in.
            Until(() => Tablet.Lines.Contains("button: Sign in"), "the Login's texts");
            Session.username = user;
            Session.password = user + "-pass";
            Session.language = "en";
            Session.country = "Singapore";
            Session.classId = "";
            Session.server = Server.Socket;
            Session.pelsalor = "E-Book";
            Session.imahomework = "Homework";
            Session.training = "Training";
            Session.logout = "Logout";
            Tablet.Invoke(() => Application.Current.MainPage = page());
        }

        /// <summary>
        /// What the tablet printed since the app started.
        /// </summary>
        public static string Printed
        {
            get
            {
                // The writer's lock keeps out writes while it is read.
                lock (writer)
                {
                    return printed.ToString();
                }
            }
        }

        /// <summary>
        /// Runs each command, with "N" standing for the number of the first item whose line is, or
        /// else holds, the text after the '|': "tap N|button: Login".
        /// </summary>
        public static void Do(params string[] commands)
        {
            foreach (var command in commands)
            {
                var parts = command.Split('|');
                if (parts.Length == 1)
                {
                    Tablet.Command(command);
                    continue;
                }
                // The item is found and used in one step on the main thread, so the page can't
                // change in between.
                Until(() =>
                {
                    var lines = Tablet.Lines.ToList();
                    var n = lines.Contains(parts[1]) ? lines.IndexOf(parts[1]) + 1 : lines.FindIndex(l => l.Contains(parts[1])) + 1;
                    if (n > 0)
                    {
                        Tablet.Command(parts[0].Replace(" N", " " + n));
                    }
                    return n > 0;
                }, parts[1]);
            }
        }

        /// <summary>
        /// Runs the command while the API server takes requests and doesn't answer: true where the
        /// tablet was free again within a second.
        /// </summary>
        public static bool FreeWhileServerIsSilent(string command)
        {
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            var api = Config.SERVER;
            Config.SERVER = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/";
            var alerts = Printed.Split("went wrong").Length;
            var doing = Task.Run(() => Do(command));
            var free = doing.Wait(1000);
            silent.Stop();
            doing.Wait();
            Config.SERVER = api;
            Until(() => Printed.Split("went wrong").Length > alerts, "the failed request's alert");
            return free;
        }

        public static void Until(Func<bool> condition, string what)
        {
            var clock = Stopwatch.StartNew();
            while (!Tablet.Invoke(condition))
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10), "waited for " + what + "; printed:\n" + Printed);
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// The first element of the shown page that matches.
        /// </summary>
        public static T Find<T>(Func<T, bool> match, Element element = null) where T : Element
        {
            element = element ?? Tablet.Shown;
            if (element is T found && match(found))
            {
                return found;
            }
            return ((IElementController)element).LogicalChildren.Select(child => Find(match, child)).FirstOrDefault(child => child != null);
        }

        public static void Printing(string text)
        {
            Until(() => Printed.Contains(text), text);
        }

        public static void Showing<T>()
        {
            Until(() => Tablet.Shown is T, typeof(T).Name);
        }
    }
}
