/*
 * Exercises the Login page: pickers filled from the server's lists, language texts and alignment,
 * the picked country's clock, sign-in for each account type and each refusal, the links, and the
 * permission asks on appearing. Config fields and the environment settings read by the Essentials
 * classes are changed for single cases and set back afterwards, so later tests see the defaults
 * Run.App sets.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TabletHost;
using TelsaVia.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace TelsaVia.Tests
{
    public class LoginTests
    {
        [Fact]
        public void ListsFillThePickersAndPickTheFirst()
        {
            Run.App();
            // Each list from the server fills its picker, and its first item is picked.
            Run.Printing("picker Country: Singapore | Egypt (picked: Singapore)");
            Run.Printing("picker Language: English | العربية (picked: English)");
        }

        [Fact]
        public void RefusedListsShowNoDataAndUnreachableServerAlerts()
        {
            var key = Config.KEY;
            // A wrong key makes the server refuse the lists, which the pickers show as "No data";
            // the finally block restores the key even if the wait fails.
            Config.KEY = "not-the-key";
            try
            {
                Run.App();
                Run.Printing("picker Country: No data (picked: No data)");
            }
            finally
            {
                Config.KEY = key;
            }
            Run.App(api: "http://127.0.0.1:9/apiv2/index/");
            // The message depends on whether this machine reports a network, since Connectivity
            // asks NetworkInterface.GetIsNetworkAvailable.
            Run.Printing(Connectivity.NetworkAccess == NetworkAccess.Internet ? "alert \"Oops something went wrong\"" : "Please check your internet connection");
            Run.Printing("picker Country:  (picked: )");
        }

        [Fact]
        public void LanguagePickSetsTheTextsAndArabicAlignsToStart()
        {
            Run.App();
            // Index 1 is the second language in the list, the Arabic one.
            Run.Do("pick N 1|picker Language");
            Run.Until(() => Run.Find<Label>(l => l.Text == "البلد") != null, "the Arabic texts");
            Run.Printing("button: تسجيل الدخول");
            Assert.Equal(TextAlignment.Start, Run.Find<Label>(l => l.Text == "البلد").HorizontalTextAlignment);
            // The language answer also sets the Session texts that the home and alert pages use
            // later.
            Assert.Equal("تسجيل الخروج", Session.logout);
            Assert.Equal("لا تزال هناك حصة مفتوحة. هل تتابع إلى {0}؟", Session.url_session_message);
            Assert.Equal("المنصة", Session.pelsalor_label);
            Run.Do("pick N 0|picker Language");
            Run.Until(() => Run.Find<Label>(l => l.Text == "Country") != null, "the English texts");
            // Going back to English changes the label alignment from Start to End.
            Assert.Equal(TextAlignment.End, Run.Find<Label>(l => l.Text == "Country").HorizontalTextAlignment);
        }

        [Fact]
        public void CountryPickShowsItsTimeTickingOnMyTime()
        {
            // A second Login, after a logout.
            Run.App();
            SignIn("visitor", "visitor-pass");
            // The logout address returns to Login, which gives the second Login this test needs.
            Run.Do("type N https://video-api.ebookplayer.example/x?logout|web:");
            Run.Showing<Login>();
            // Index 1 picks the second country in the list.
            Run.Do("pick N 1|picker Country");
            // The expected time is Cairo's current time, converted from UTC through the system
            // time zone database.
            var cairo = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, TimeZoneInfo.FindSystemTimeZoneById("Africa/Cairo"));
            // The clocks of Login pages left behind each add a second to the shared time between
            // the loop's steps, so the shown time may run ahead by some seconds.
            Run.Until(() => Shown() is TimeSpan shown && Math.Abs((shown - cairo.TimeOfDay).TotalMinutes) < 3, "Cairo's time");

            // Most steps of the label are one second.
            var last = Shown().Value;
            var steps = new List<double>();
            while (steps.Count < 5)
            {
                var next = last;
                // The lambda runs on the main thread and stores the newly read time in next, so
                // the step can be taken from it.
                Run.Until(() => (next = Shown().Value) != last, "the next second");
                steps.Add((next - last).TotalSeconds);
                last = next;
            }
            steps.Sort();
            // Index 2 of the five sorted steps is their median, so up to two steps lengthened by
            // extra seconds still pass: for 1, 1, 1, 2, 2 the median is 1.
            Assert.Equal(1, steps[2]);

            // The tablet waits for no answer.
            Assert.True(Run.FreeWhileServerIsSilent("pick N 0|picker Country"));
        }

        /// <summary>
        /// Reads the clock label, found as a text ending in "M" that holds a colon; its second
        /// word, for example 03:15:42, is parsed as hours, minutes and seconds, and null is
        /// returned while no clock is shown.
        /// </summary>
        static TimeSpan? Shown()
        {
            var clock = Run.Find<Label>(l => l.Text.EndsWith("M") && l.Text.Contains(":"));
            return clock == null ? (TimeSpan?)null : TimeSpan.ParseExact(clock.Text.Split(' ')[1], "hh\\:mm\\:ss", CultureInfo.InvariantCulture);
        }

        static void SignIn(string username, string password)
        {
            // Both commands match "entry: " exactly; the password reaches the second entry only
            // because the filled first entry's line no longer reads exactly that.
            Run.Do("type N " + username + "|entry: ", "type N " + password + "|entry: ", "tap N|button: Sign in");
        }

        [Fact]
        public void StudentSignsInToHomePage()
        {
            // Location is on, with no fix cached yet.
            Run.App();
            // With the cached fix off, GetLastKnownLocationAsync returns null, so sign-in must ask
            // for a fresh fix; the next Run.App clears this setting.
            Environment.SetEnvironmentVariable("DEVICE_LOCATION_CACHED", "no");
            SignIn("student", "student-pass");
            Run.Showing<HomePage>();
            Assert.Equal("student", Session.username);
            Assert.Equal("Singapore", Session.country);
            Assert.Equal(Run.Server.Socket, Session.server);
        }

        [Fact]
        public void TrialAndOtherAccountsSignInToHome2()
        {
            foreach (var user in new[] { "trial", "teacher" })
            {
                Run.App();
                SignIn(user, user + "-pass");
                Run.Showing<Home2>();
                Assert.IsType<NavigationPage>(Application.Current.MainPage);
                // StaticPage.home holds the Home2 that is actually on screen.
                Assert.Same(StaticPage.home, Tablet.Shown);
            }
            // After the loop, the class id comes from the teacher's sign-in, the last one made.
            Assert.Equal("C-7", Session.classId);
        }

        [Fact]
        public void SignInRefusalsShowTheirAlertAndGiveTheButtonBack()
        {
            Run.App();
            // Tablet.Invoke needs a return value, hence the 0; the phone idiom is set only for
            // this one tap.
            Tablet.Invoke(() => { Device.SetIdiom(TargetIdiom.Phone); return 0; });
            Run.Do("tap N|button: Sign in");
            Tablet.Invoke(() => { Device.SetIdiom(TargetIdiom.Tablet); return 0; });
            Run.Printing("\"Device Not Support\"");

            Run.Do("tap N|button: Sign in");
            // A second tap with empty fields gets the incomplete-form alert instead.
            Run.Printing("Please complete all the field");

            var version = Config.VERSION;
            // An older app version is refused before the password is checked; the version is set
            // back right after.
            Config.VERSION = "2.9";
            SignIn("student", "wrong");
            Run.Printing("This version is no longer supported. Please update the app.");
            Config.VERSION = version;

            // With no location setting, GetLocationAsync fails with FeatureNotEnabledException,
            // whose message is printed.
            Environment.SetEnvironmentVariable("DEVICE_LOCATION", null);
            Run.Do("tap N|button: Sign in");
            Run.Printing("Location services are off.");

            Environment.SetEnvironmentVariable("DEVICE_LOCATION", "1.35,103.8");
            Run.Do("tap N|button: Sign in");
            Run.Printing("alert \"\": \"Wrong password\"");
            // The wait for the Sign in line shows the button is usable again after the refusal.
            Run.Do("show|button: Sign in");
            Assert.IsType<Login>(Tablet.Shown);
        }

        [Fact]
        public void LinksOpenTheirAddresses()
        {
            Run.App();
            foreach (var link in new[] { "Trademarks", "Privacy Policies", "Terms & Conditions", "Forgot Password", "Student first time registration" })
            {
                // Launcher only prints each address it would open, so the addresses are checked in
                // the printed text.
                Run.Do("tap N|label: " + link);
            }
            Run.Printing("opens https://www.school.example/page/53/0/trademarks");
            Run.Printing("opens https://www.school.example/page/34/0/privacy-policy");
            Run.Printing("opens https://www.school.example/page/35/0/terms-conditions");
            Run.Printing("opens https://admin.school.example/ebook/forgotPassword.php");
            Run.Printing("opens https://admin.school.example/ebook/registration/Registration2.php");
        }

        [Fact]
        public void AppearingAsksForCameraThenMicrophone()
        {
            // Storage is granted so Login shows, and Camera and Microphone are both refused, so
            // both get asked.
            Run.App("Storage", "Camera,Microphone");
            // The server, in this process, may print in between.
            Run.Printing("Permission asked: Microphone");
            var printed = Run.Printed;
            // Camera's line must be printed and must come before Microphone's.
            Assert.InRange(printed.IndexOf("Permission asked: Camera"), 0, printed.IndexOf("Permission asked: Microphone"));
        }
    }
}
