/*
 * Hosts the signed-in portal in a web view and watches the connection while it is shown. The
 * constructor sets the auto-login address from Session.platform and Session.key, and prepares the
 * lost-connection page. OnAppearing connects the socket in the background and then starts
 * CheckOnline, which polls every three seconds and pushes that page on the first failed check.
 * Navigation events toggle the spinner, record the URL and spot logout, which, like the logout
 * button, blanks Session, stops polling, closes the socket and makes Login the root page.
 */
using System;
using System.Threading.Tasks;
using System.Net;

using Newtonsoft.Json;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelsaVia.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Home2 : ContentPage
    {
        /// <summary>
        /// Static, so the one-time reload of the main page with "?cache" happens once per process,
        /// not once per page instance.
        /// </summary>
        static bool first = true;

        /// <summary>
        /// Public static loop flag for CheckOnline. Cleared on the first failed check, so the lost
        /// page is pushed at most once until it is set back to true, and at logout, so the checks
        /// stop.
        /// </summary>
        public static bool StartAlready = true;

        public Home2()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundImageSource = ImageSource.FromResource((Device.RuntimePlatform == "iOS") ? "TelsaVia.Images.ebookbgios.png" : "TelsaVia.Images.ebookbg.png");

            
            // Only the exact value "homework" picks the homework auto-login path; any other value,
            // including empty, uses the default one.
            if (Session.platform == "homework")
            {
                wb.Source = "https://video-api.ebookplayer.example/auto-login-homework/" + Session.key;
            }
            else
            {
                wb.Source = "https://video-api.ebookplayer.example/auto-login/" + Session.key;
            }
            // Built once here, holding this page, so CheckOnline can later push this same
            // instance.
            StaticPage.lostPage = new LostConnection(this);
                

            wb.Navigated += Wb_Navigated;
            wb.Navigating += Wb_Navigating;
        }

        protected override void OnAppearing()
        {
            if (Session.loginType == "online")
            {
                base.OnAppearing();

                // For this one username, neither the socket nor the connection checks start.
                if (Session.username != "100-000001")
                {
                    // Connect runs off the UI thread; CheckOnline starts once it has finished,
                    // whether it completed or faulted, since ContinueWith is given no condition.
                    Task.Run(() => //perform background work here
                    {                            
                        WebSocket.Connect();

                    }).ContinueWith(task =>
                    {
                        CheckOnline();
                    });
                }      
            }
        }

        public static void StartOnlineTrail()
        {

        }

        public async void CheckOnline()
        {
            // Each pass waits three seconds, then runs the check on the thread pool; Unwrap makes
            // the await cover the check itself, not only its scheduling, so passes never overlap.
            while (StartAlready)
            {
                await Task.Delay(3000).ContinueWith(task => Task.Run(() => //perform background work here
                {
                    if (!WebSocket.IsOnline())
                    {
                        // Read again because logout may clear the flag during the delay; in that
                        // case only the log lines below are written.
                        if (StartAlready)
                        {
                            StartAlready = false;
                            Console.WriteLine("\n\n===============================\n");
                            Console.WriteLine("Connection Closed");
                            Console.WriteLine("\n===============================\n\n");

                            // The pushed page must be shown from the main thread, while this check
                            // runs on a pool thread.
                            Device.BeginInvokeOnMainThread(() => {
                                // Code to run on the main thread
                                Navigation.PushModalAsync(StaticPage.lostPage);
                            });

                        } else
                        {
                            Console.WriteLine("\n\n===============================\n");
                            Console.WriteLine("Check Connection Send");
                            Console.WriteLine("\n===============================\n\n");
                        }
                        
                    }
                })
                ).Unwrap();
            }
        }

        private void Wb_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // The page is hidden while loading so the spinner shows instead, until Wb_Navigated
            // reverses these three settings.
            wb.IsVisible = false;
            ai.IsVisible = true;
            ai.IsRunning = true;
        }

        private void Wb_Navigated(object sender, WebNavigatedEventArgs e)
        {
            wb.IsVisible = true;
            ai.IsVisible = false;
            ai.IsRunning = false;

            Session.currentUrl = e.Url;

            // The portal signals logout through the URL. Session fields are blanked, the cookie
            // container is replaced so that the next login starts without old cookies, and the
            // checks stop and the socket is closed before the login page becomes the root page.
            if (e.Url.Contains("?logout"))
            {
                Session.password = "";
                Session.username = "";
                Session.channelId = "";
                Session.key = "";
                Session.channelWeb = "";
                Session.classId = "";
                Session.currentUrl = "";
                Session.platform = "";
                Session.language = "";
                Session.country = "";
                Session.loginType = "";
                Session.latitude = "";
                Session.longitude = "";
                Session.franchise = "";
                Session.server = "";
                Session.masterId = "";
                this.wb.Cookies = new System.Net.CookieContainer(1); //clean up cookie

                StartAlready = false;
                WebSocket.Close();
                Application.Current.MainPage = new Login();
            }

            // Example: the first arrival at .../mainPage/v3/mainpage.php loads that URL plus
            // "?cache"; that load also matches the path, but first is now false, so it does not
            // reload again.
            if (e.Url.Contains("mainPage/v3/mainpage.php") && first )
            {
                wb.Source = e.Url + "?cache";

                first = false;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the press, so this page is never popped; the button only
            // steps back through the web view's history when there is any.
            base.OnBackButtonPressed();

            if (wb.CanGoBack)
            {
                wb.GoBack();
            }

            return true;
        }

        async void FAB_Clicked(object sender, EventArgs e)
        {
            // Logout goes ahead only on "Yes"; unlike the URL-driven logout, the cookie container
            // is left as it is.
            if (await DisplayAlert("", "Do you want to logout now?", "Yes", "No"))
            {
                Session.password = "";
                Session.username = "";
                Session.channelId = "";
                Session.key = "";
                Session.channelWeb = "";
                Session.classId = "";
                Session.currentUrl = "";
                Session.platform = "";
                Session.language = "";
                Session.country = "";
                Session.loginType = "";
                Session.latitude = "";
                Session.longitude = "";
                Session.franchise = "";
                Session.server = "";
                Session.masterId = "";

                // Cleared before the socket closes so that a running check which then finds the
                // socket offline does not push the lost page.
                StartAlready = false;
                WebSocket.Close();
                Application.Current.MainPage = new Login();
            }
        }
    }
}
