/*
 * Shows a fixed web workspace full-screen in a WebView and offers logout. The constructor starts a
 * WebSocket object on a background thread, hides the navigation bar and picks a background image
 * by platform. The navigation handlers swap the WebView and the activity indicator while pages
 * load. After the user confirms logout, the Session fields are blanked, WebSocket.Close is called
 * and the app's main page becomes a Login page.
 */
using System;
using Xamarin.Essentials;
using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace TelsaVia.Pages
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class HomeTest : Xamarin.Forms.ContentPage
    {
	
        public HomeTest()
        {
            InitializeComponent();
            // The WebSocket is constructed on a thread-pool thread without awaiting, so the rest
            // of the constructor runs concurrently with it.
            Task.Run(() => new WebSocket());
            
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            
            // Only an exact "iOS" match selects the iOS image; every other platform gets the
            // default one.
            this.BackgroundImageSource = Xamarin.Forms.ImageSource.FromResource(Xamarin.Forms.Device.RuntimePlatform == "iOS" ? "TelsaVia.Images.ebookbgios.png" : "TelsaVia.Images.ebookbg.png");
            logout_icon.Source = Xamarin.Forms.ImageSource.FromResource("TelsaVia.Images.logout.png");

            

            wb.Source = "https://workspace.example/workspace/Canvas/index.html";
            wb.Navigated += Wb_Navigated;
            wb.Navigating += Wb_Navigating;
        }

		/// <summary>
		/// Hides the WebView and shows the spinner during loading; Wb_Navigated reverses both when
		/// navigation completes.
		/// </summary>
		void Wb_Navigating(object sender, Xamarin.Forms.WebNavigatingEventArgs e)
        {
            wb.IsVisible = false;
            ai.IsVisible = true;
            ai.IsRunning = true;
        }

        void Wb_Navigated(object sender, Xamarin.Forms.WebNavigatedEventArgs e)
        {
            wb.IsVisible = true;
            ai.IsVisible = false;
            ai.IsRunning = false;
        }
        

        private async void FAB_Clicked(object sender, System.EventArgs e)
        {
            // DisplayAlert yields true only for "Yes", so "No" leaves the session intact.
            if (await DisplayAlert("", "Do you want to logout now?", "Yes", "No"))
            {
                Session.password = "";
                Session.username = "";
                Session.channelId = "";
                Session.key = "";
                Session.channelWeb = "";
                Session.classId = "";
                // Close is called on the type itself, not on the instance created in the
                // constructor.
                WebSocket.Close();

                // Replacing MainPage discards this page rather than pushing onto a navigation
                // stack.
                Xamarin.Forms.Application.Current.MainPage = new Login(null);
            }
        }


    }
}
