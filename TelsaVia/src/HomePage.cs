/*
 * Builds the signed-in home screen in code: a logo, a two-tile grid for the e-book and homework
 * platforms, a logout button and a footer label, all stacked in a scroll view. The button text,
 * footer and tile captions are read from Session once, when the page is constructed. Tapping a
 * tile calls that platform's sign-in method. Logout empties the Session fields, waits half a
 * second, then on the UI thread closes the WebSocket and replaces the app's main page with a new
 * Login page.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TelsaVia
{
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Kept as a field because Logout_Clicked recolors this button after construction.
        /// </summary>
        private Button logout;
        private Image imalogo;
        private Image header;
        private Label cpr;

        public HomePage()
        {
            // The caption is copied from Session.logout at construction, so clearing
            // Session.logout later does not change this button's text.
            this.logout = new Button
            {
                Text = Session.logout,
                TextColor = Color.White,
                WidthRequest = 260,
                BackgroundColor = Color.FromHex("#9c9c9c"),
                CornerRadius = 20,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 55, 0, 0)
            };

            this.imalogo = new Image
            {
                Source = ImageSource.FromResource("TelsaVia.Images.logo.png"),
                Margin = new Thickness(10,70,0,30),
                WidthRequest = 160,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            this.header = new Image
            {
                Source = ImageSource.FromResource("TelsaVia.Images.header4.png"),
                WidthRequest = 350,
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            this.cpr = new Label
            {
                Text = Session.cpr,
                Margin = new Thickness(0, 70, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.End,
                FontSize = 16,
                TextColor = Color.Black
            };
            this.logout.Clicked += Logout_Clicked;
            Title = Config.NAME;
            // iOS gets its own background image and every other platform shares the second one.
            // The chosen name is appended to the embedded-resource prefix on the next line.
            var background = Device.RuntimePlatform == "iOS" ? "ebookbgios.png" : "roribak.png";
            this.BackgroundImageSource = ImageSource.FromResource("TelsaVia.Images."+background);
            Grid gridLayout = new Grid
            {
                Margin = new Thickness(0, 15, 0, 0),
                HeightRequest = 200,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            gridLayout.RowDefinitions.Add(new RowDefinition());
            // Both columns have a fixed 300-unit width, so the grid is 600 units wide whatever the
            // screen width.
            gridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(300, GridUnitType.Absolute) });
            gridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(300, GridUnitType.Absolute) });
            // The 50-unit left margin here and the 50-unit right margin on the e-book frame fall
            // on the inner sides of the two columns, which leaves a 100-unit gap between the
            // tiles.
            var homework = new Frame
            {
                BackgroundColor = Color.FromHex("#fffdf7"),
                HasShadow = true,
                Padding = new Thickness(0, 10, 0, 0),
                Margin = new Thickness(50, 0, 0, 0),
                BorderColor = Color.FromHex("#8c0000"),
                CornerRadius = 5,
                Content = new StackLayout
                {
                    Children =
                    {
                        new Image
                        {
                            Source = ImageSource.FromResource("TelsaVia.Images.homework7.png"),
                            VerticalOptions=LayoutOptions.Center,
                            HeightRequest = 150,
                            WidthRequest = 100
                        },
                        new Label
                        {
                            Text = Session.imahomework,
                            HorizontalTextAlignment=TextAlignment.Center,
                            FontAttributes=FontAttributes.Bold,
                            TextColor=Color.Black
                        }
                    },
                    GestureRecognizers =
                    {
                        new TapGestureRecognizer
                        {
                            // The recognizer sits on the StackLayout inside the frame, so a tap on
                            // the image or the label starts the homework sign-in.
                            Command = new Command(() => StartHomeworkTap())
                        }
                    }
                }
            };
            var ebook = new Frame
            {
                BackgroundColor = Color.FromHex("#fffdf7"),
                HasShadow = true,
                Padding = new Thickness(0, 10, 0, 0),
                Margin = new Thickness(0, 0, 50, 0),
                BorderColor = Color.FromHex("#8c0000"),
                CornerRadius = 5,
                Content = new StackLayout
                {
                    Children =
                    {
                        new Image { Source = ImageSource.FromResource("TelsaVia.Images.ebook7.png"),
                            VerticalOptions=LayoutOptions.Center,
                            HeightRequest = 150,
                            WidthRequest = 100
                        },
                        new Label
                        {
                            Text=Session.pelsalor,HorizontalTextAlignment=TextAlignment.Center,FontAttributes=FontAttributes.Bold,TextColor=Color.Black
                        }
                    },
                    GestureRecognizers =
                    {
                        new TapGestureRecognizer
                        {
                            Command = new Command(() => StartEbookTap())
                        }
                    }
                }
            };
            // The arguments are column then row, so homework goes in the right column (1) and the
            // e-book tile in the left (0), whatever order they are declared in.
            gridLayout.Children.Add(homework, 1, 0);
            gridLayout.Children.Add(ebook, 0, 0);
            ScrollView scroll = new ScrollView
            {
                Content = new StackLayout
                {
                    Children =  
                    {
                        imalogo,
                        gridLayout,
                        logout,
                        cpr
                    }
                }
            };
            Content = scroll;
        }

        /// <summary>
        /// The e-book tile signs in to the e-book platform.
        /// </summary>
        private async void StartEbookTap()
        {
            // The tap command returns at once; the awaited sign-in continues in this async void
            // handler.
            await EbookSignInAsync();
        }

        /// <summary>
        /// The homework tile signs in to the homework platform.
        /// </summary>
        private async void StartHomeworkTap()
        {
            await HomeworkSignInAsync();
        }

        private void Logout_Clicked(object sender, EventArgs e)
        {
            // The button turns a different color right away, giving visible feedback during the
            // 500 ms wait before the page is replaced.
            this.logout.BackgroundColor= Color.FromHex("#dbbf42");
            // Credentials, channel, class, URL and location values are all reset to empty strings,
            // not null. Session.logout, pelsalor and imahomework also supply this page's captions,
            // so a HomePage built after this without refilling them shows empty text.
            Session.password = "";
            Session.username = "";
            Session.channelId = "";
            Session.key = "";
            Session.channelWeb = "";
            Session.classId = "";
            Session.currentUrl = "";
            Session.longitude = "";
            Session.latitude = "";
            Session.logout = "";
            Session.pelsalor = "";
            Session.imahomework = "";
            // The delay runs on a thread-pool task so this handler returns immediately and the
            // color change can render first.
            Task.Run(async () => {
                await Task.Delay(500);
                // Closing the socket and setting MainPage touch app and UI state, so they are
                // marshalled back to the main thread from the background task.
                Device.BeginInvokeOnMainThread(() => {
                    WebSocket.Close(); 
                    // Setting MainPage replaces the whole page hierarchy, so this HomePage is no
                    // longer shown after logout.
                    App.Current.MainPage = new Pages.Login(null);
                });
            });
        }
    }
}
