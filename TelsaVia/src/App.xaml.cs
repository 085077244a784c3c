/*
 * Picks the first page from the storage permission status, and on resume either returns to login
 * or reconnects the websocket in the background and then checks online state on the home page.
 */
using TelsaVia.Pages;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;

using Xamarin.Forms;

namespace TelsaVia
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            // Result blocks the constructor until the permission check completes; any status other
            // than Granted shows the permission page.
            if(CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage).Result == PermissionStatus.Granted)
            {
                MainPage = new Login(null);
            }
            else
            {
                MainPage = new ForcePermission();
            }
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
            System.Console.WriteLine("resume");
            // An empty session URL sends the user back to login.
            if (Session.currentUrl == "")
            {
                MainPage = new Login(null);
            }
            else
            {
                System.Threading.Tasks.Task.Run(() => {
                    WebSocket.Connect();
                }).ContinueWith((task) => {
                    StaticPage.home.CheckOnline();
                });
            }
        }
    }
}
