/*
 * Builds a teacher home screen entirely in code: a logo, a two-column grid with two tappable
 * tiles, a logout button and a text label, stacked inside a scroll view. Each tile opens a
 * ConnectPage bound to a new ConnectionViewModel, first calling Search with 1 for the training
 * tile or 2 for the other tile. If Session.classId is already set, the user must first confirm an
 * alert before that happens. Logout clears several Session values, then after a short delay closes
 * the WebSocket and replaces the app's main page with Login. The page shares all of its state
 * through Session members, reading text at construction and clearing values on logout.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using TelsaVia.Pages;
using Xamarin.Essentials;
using Newtonsoft.Json;

namespace TelsaVia
{
    public partial class HomePageTeacher : ContentPage
    {
        /// <summary>
        /// Kept as a field so Logout_Clicked can change this button's colour when it runs.
        /// </summary>
        Button logout;
        Image imalogo;
        Image header;
        Label cpr;

        /// <summary>
        /// All controls are built here rather than in XAML, so any text taken from Session is read
        /// once, when the page is constructed.
        /// </summary>
        public HomePageTeacher()
        {
           
            logout = new Button
            {
                BackgroundColor = Color.FromHex("#8c8c8c"),
                Text = Session.logout,
                WidthRequest = 250,
                CornerRadius = 20,
                FontSize = 20,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0,80,0,0)
            };
            imalogo = new Image
            {
                Source = ImageSource.FromResource("TelsaVia.Images.logo.png"),
                Margin = new Thickness(0, 30, 0, 0),
                WidthRequest = 160,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            header = new Image
            {
                Source = ImageSource.FromResource("TelsaVia.Images.header4.png"),
                Margin = new Thickness(0, 10, 0, 0),
                WidthRequest = 350,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // The 90-unit top margin and end-aligned text place this label at the bottom of the
            // scrolled stack, below the logout button.
            cpr = new Label { 
                Text = Session.cpr,  
                FontSize = 16,
                Margin = new Thickness(0,90,0,0),
                HorizontalTextAlignment=TextAlignment.Center,
                VerticalTextAlignment=TextAlignment.End,
                TextColor=Color.Black
            };
            logout.Clicked += Logout_Clicked;
            Title = Config.NAME;
            // Device.RuntimePlatform is compared with the literal "iOS", so iOS gets its own
            // background image and every other platform gets the second resource.
            this.BackgroundImageSource = ImageSource.FromResource(Xamarin.Forms.Device.RuntimePlatform == "iOS" ? "TelsaVia.Images.ebookbgios.png" : "TelsaVia.Images.roribak.png");
           

            // One row and two fixed 300-unit columns, so the grid is 600 units wide no matter how
            // wide the screen is, and the ScrollView wrapping the page handles any overflow.
            Grid grid = new Grid
            {
                Margin = new Thickness(0, 30, 0, 0),
                HeightRequest = 200,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            grid.RowDefinitions.Add(new RowDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(300, GridUnitType.Absolute)
            });

            grid.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(300, GridUnitType.Absolute)
            });

            // The 50-unit left margin on this tile, together with the 50-unit right margin on the
            // ebook tile, keeps space between the two tiles, because training sits in the right
            // column.
            Frame training = new Frame {
                BackgroundColor = Color.FromHex("#fffdf7"),
                HasShadow = true,
                Padding = new Thickness(0, 10, 0, 0),
                Margin = new Thickness(50, 0, 0, 0),
                BorderColor = Color.FromHex("#8c0000"),
                CornerRadius = 5,
                Content = new StackLayout
                {
                    Children = {
                        new Image {
                            Source = ImageSource.FromResource("TelsaVia.Images.training7.png"),
                            VerticalOptions=LayoutOptions.Center,
                            HeightRequest=150,
                            WidthRequest=100
                        },
                        new Label {
                            Text = Session.training, HorizontalTextAlignment = TextAlignment.Center, FontAttributes = FontAttributes.Bold,TextColor=Color.Black,},
                    },

                },


            };
            // The tap recognizer is attached to the frame's inner StackLayout, not to the Frame
            // itself.
            training.Content.GestureRecognizers.Add(new TapGestureRecognizer {
                Command = new Command(async () =>
                 {

                     // An empty classId skips the confirmation and opens the connection page
                     // straight away. Any other value, including one left over from an earlier
                     // connection, triggers the alert first.
                     if (Session.classId == "")
                     {
                         var connectionPage = new ConnectPage();
                         var connectVM = new ConnectionViewModel();
                         connectVM.NavigatePage = connectionPage;
                         connectionPage.BindingContext = connectVM;
                         // Argument 1 marks this as the training tile's search. The ebook tile
                         // passes 2 to the same method on its own view model.
                         connectVM.Search(1);
                         // Navigation is marshalled to the UI thread because pushing a page
                         // changes the UI.
                         Device.BeginInvokeOnMainThread(async () =>
                         {
                             await Navigation.PushAsync(connectionPage);
                         });
                     }
                     else
                     {
                         Device.BeginInvokeOnMainThread(async () =>
                         {
                             // DisplayAlert returns true only when the accept button, labelled
                             // with Session.url_session_ok, is tapped. Tapping the other button
                             // closes the dialog and leaves the current page as it is.
                             var result = await DisplayAlert(Session.url_session_title, String.Format(Session.url_session_message, Session.pelsalor_label),Session.url_session_ok,Session.url_session_no);
                             if (result)
                             {
                                 var connectionPage = new ConnectPage();
                                 var connectVM = new ConnectionViewModel();
                                 connectVM.NavigatePage = connectionPage;
                                 connectionPage.BindingContext = connectVM;
                                 connectVM.Search(1);
                                 // This code already runs inside a main-thread callback, so this
                                 // second dispatch only queues the push to run after the current
                                 // callback finishes.
                                 Device.BeginInvokeOnMainThread(async () =>
                                 {
                                     await Navigation.PushAsync(connectionPage);
                                 });
                             }
                         });
                     }
                 })
            });

            Frame ebook = new Frame
            {
                BackgroundColor = Color.FromHex("#fffdf7"),
                HasShadow = true,
                Padding = new Thickness(0, 6, 0, 0),
                Margin = new Thickness(0, 0, 50, 0),
                BorderColor= Color.FromHex("#8c0000"),
                CornerRadius = 5,
                Content = new StackLayout
                {
                    Children = {
                        new Image {
                            Source = ImageSource.FromResource("TelsaVia.Images.ebook7.png"),
                            VerticalOptions=LayoutOptions.Center,
                            HeightRequest=150,
                            WidthRequest=100
                        },
                        new Label {
                            Text = Session.pelsalor,
                            HorizontalTextAlignment = TextAlignment.Center,
                            FontAttributes = FontAttributes.Bold,
                            TextColor=Color.Black,},
                    },

                },


            };

            // This handler follows the same steps as the training tile, including the classId
            // check and the confirmation alert, and differs only in passing 2 to Search.
            ebook.Content.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {

                    if (Session.classId == "")
                    {
                        var connectionPage = new ConnectPage();
                        var connectVM = new ConnectionViewModel();
                        connectVM.NavigatePage = connectionPage;
                        connectionPage.BindingContext = connectVM;
                        connectVM.Search(2);
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Navigation.PushAsync(connectionPage);
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            var result = await DisplayAlert(Session.url_session_title, String.Format(Session.url_session_message, Session.pelsalor_label), Session.url_session_ok, Session.url_session_no);
                            if (result)
                            {
                                var connectionPage = new ConnectPage();
                                var connectVM = new ConnectionViewModel();
                                connectVM.NavigatePage = connectionPage;
                                connectionPage.BindingContext = connectVM;
                                connectVM.Search(2);
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await Navigation.PushAsync(connectionPage);
                                });
                            }
                        });
                    }

                })
            });

            // Grid.Children.Add takes the column first and then the row, so training goes in the
            // right column and ebook in the left column, both in row 0.
            grid.Children.Add(training, 1, 0);
            grid.Children.Add(ebook, 0, 0);

            // The scroll view lets the fixed-size content, a 600-unit grid plus the top and bottom
            // margins, stay reachable on small screens.
            var scroll = new ScrollView();
            scroll.Content = new StackLayout{
                Children = {
                    imalogo,
                    grid,
                    
                    logout,
                    cpr,
                }
            };

            Content = scroll;
        }

        /// <summary>
        /// Clears the session and returns to the Login page. The sequence is: recolour the button,
        /// clear Session values at once, then close the socket and swap the page after a delay.
        /// </summary>
        void Logout_Clicked(object sender, EventArgs e)
        {
            // The colour change is seen straight away, during the 500 ms before the page is
            // replaced, and acts as feedback for the tap.
            logout.BackgroundColor = Color.FromHex("#dbbf42");
            Session.password = "";
            Session.username = "";
            Session.channelId = "";
            Session.key = "";
            Session.channelWeb = "";
            Session.classId = "";
            Session.currentUrl = "";
            Session.longitude = "";
            Session.latitude = "";
            // The delay runs on a background task so the click handler returns right away. The
            // socket close and the page swap then run half a second later.
            Task.Run(async () =>
            {
                await Task.Delay(500);
                // The WebSocket.Close call and the MainPage swap are dispatched to the main thread
                // because assigning MainPage changes the UI.
                Device.BeginInvokeOnMainThread(() =>
                {
                    WebSocket.Close();
                    // Assigning a new MainPage drops the whole current page hierarchy, including
                    // this page and any navigation stack above it, so the back button cannot
                    // return here after logout.
                    Application.Current.MainPage = new TelsaVia.Pages.Login();
                });
            });

          
        }

    }
}
