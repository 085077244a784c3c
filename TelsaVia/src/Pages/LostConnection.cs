/*
 * Shows a centred "Connection Lost" screen with a reconnect button. Both that button and the back
 * button run WebSocket.Connect on a background task and then call CheckOnline on the shared
 * StaticPage.home.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TelsaVia.Pages
{
	public class LostConnection : ContentPage
    {
		/// <summary>
		/// The home argument is not read here.
		/// </summary>
		public LostConnection (Home2 home)
		{
            StackLayout sl = new StackLayout();
            sl.Orientation = StackOrientation.Vertical;
            sl.HorizontalOptions = LayoutOptions.Center;
            sl.VerticalOptions = LayoutOptions.Center;

            Label label = new Label();
            label.Text = "Connection Lost";
            label.HorizontalTextAlignment = TextAlignment.Center;
            label.FontSize = 28;
            label.FontAttributes = FontAttributes.Bold;
            sl.Children.Add(label);

            label = new Label();
            label.Text = "Please click below button to reconnect this app to server.";
            label.HorizontalTextAlignment = TextAlignment.Center;
            label.FontSize = 15;
            sl.Children.Add(label);

            Button b = new Button();
            b.BackgroundColor = Color.DarkGreen;
            b.TextColor = Color.White;
            b.Text = "Reconnect";
            b.Margin = new Thickness(0, 30);
            b.Command = new Command(() =>
            {
                // ContinueWith runs on any kind of completion, so CheckOnline is called even when
                // Connect throws.
                Task.Run(() => WebSocket.Connect()).ContinueWith((task) => StaticPage.home.CheckOnline());
            });
            sl.Children.Add(b);

            this.Content = sl;
        }

        protected override bool OnBackButtonPressed()
        {
            Task.Run(() => WebSocket.Connect()).ContinueWith((task) => StaticPage.home.CheckOnline());
            // Returning true consumes the back press. The page stays and a reconnect attempt
            // starts instead of navigating back.
            return true;
        }
    }
}
