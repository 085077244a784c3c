/*
 * Shows a full-screen web view that logs in using the session key and language. It also starts a
 * WebSocket in the background. When the web view reaches a logout URL, the page clears the
 * session, closes the socket and returns to Login.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelsaVia.Pages
{
    public class Home : ContentPage
    {
        XFWKWebView wk;
        public Home()
        {

            wk = new XFWKWebView
            {
                Url = "https://video-api.ebookportal.example/auto-login/" + Session.key + "/language=" + Session.language,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand

            };

            NavigationPage.SetHasNavigationBar(this, false);

            wk.Navigated += Wk_Navigated;

            BackgroundImageSource = ImageSource.FromResource(Device.RuntimePlatform == Device.iOS ? "TelsaVia.Images.ebookbgios.png" : "TelsaVia.Images.roribak.png");

            // Builds the WebSocket on a thread-pool thread so the page is not held up. The
            // returned instance is discarded, and the socket is later shut down through the static
            // WebSocket.Close.
            Task.Run(()=> {
                return new WebSocket();
            });

            Content = wk;
        }

        private void Wk_Navigated(object sender, WebNavigatedEventArgs e)
        {

            // Any navigated URL containing "?logout" counts as a logout, for example
            // ".../home?logout=1".
            if (e.Url.Contains("?logout"))
            {
                Session.password = "";
                Session.username = "";
                Session.channelId = "";
                Session.key = "";
                Session.channelWeb = "";
                Session.classId = "";

                WebSocket.Close();
                Application.Current.MainPage = new Login(null);
            }

        }
    }
}
