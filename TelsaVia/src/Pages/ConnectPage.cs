/*
 * Builds a page titled Config.NAME that holds no logic and shows only a running activity indicator
 * above a centred black "Connecting..." label, both in the vertical middle of the screen.
 */
using Xamarin.Forms;

namespace TelsaVia.Pages
{
    /// <summary>
    /// Shown while ConnectionViewModel signs the teacher in to a platform.
    /// </summary>
    public class ConnectPage : ContentPage
    {
        public ConnectPage()
        {
            Title = Config.NAME;
            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new ActivityIndicator { IsRunning = true },
                    new Label
                    {
                        Text = "Connecting...",
                        HorizontalTextAlignment = TextAlignment.Center,
                        TextColor = Color.Black
                    }
                }
            };
        }
    }
}
