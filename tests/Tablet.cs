using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using TabletHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelsaVia.Tests
{
    /// <summary>
    /// Starts the app on the stand-in tablet with the given device settings, and waits on it.
    /// </summary>
    static class Run
    {
        static StringWriter printed;

        public static void App(string permissions = "Storage", string server = "http://127.0.0.1:9/apiv2/index/")
        {
            Environment.SetEnvironmentVariable("DEVICE_PERMISSIONS", permissions);
            Environment.SetEnvironmentVariable("TELSAVIA_SERVER", server);
            Environment.SetEnvironmentVariable("DEVICE_PREFERENCES", Path.Combine(Path.GetTempPath(), "telsavia-tests-preferences"));
            printed = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(printed));
            Tablet.Start();
        }

        /// <summary>
        /// What the tablet printed since the app started.
        /// </summary>
        public static string Printed => printed.ToString();

        public static void Until(Func<bool> condition, string what)
        {
            var clock = Stopwatch.StartNew();
            while (!Tablet.Invoke(condition))
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10), "waited for " + what + "; printed:\n" + Printed);
                Thread.Sleep(50);
            }
        }
    }
}
