/*
 * Builds the login screen in one constructor pass. It creates the labels, pickers, entries, link
 * labels and the button, and picks the page background by platform and the outer column
 * proportions by device type. It then posts a request to the API and blocks until the reply
 * arrives, filling the country and language pickers along with the countryName and langList
 * dictionaries. Only after that are the controls nested as grids inside a frame inside a scroll
 * view. The button and picker handlers are attached here, and the first picker entries are
 * selected last, so those handlers already see the filled lists.
 */
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Net;
using System.Reflection;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelsaVia.Pages
{
    public partial class Login : ContentPage
    {
        /// <summary>
        /// xobj is optional and is only stored. The network call inside this constructor must
        /// finish before the page can be shown.
        /// </summary>
        public Login(object xobj = null)
        {
            Title = Config.NAME;
            // The platform is compared with the literal "iOS", so every iOS device gets one
            // embedded background and every other platform gets the other; both are loaded from
            // the executing assembly.
            BackgroundImageSource = Device.RuntimePlatform == "iOS" ? ImageSource.FromResource("TelsaVia.Images.ebookbgios.png", Assembly.GetExecutingAssembly()) : ImageSource.FromResource("TelsaVia.Images.roribak.png", Assembly.GetExecutingAssembly());

            // Reusable components.
            indicator = new ActivityIndicator();

            // This label is placed under the password entry, in the middle column of the form grid
            // at row index 4.
            myTime = new Label()
            {
                Text = "My Time",
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center
            };

            title = new Label()
            {
                Text = "Welcome To " + Config.NAME,
                FontSize = 25,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 5, 0, 30),
                HorizontalTextAlignment = TextAlignment.Center,
            };

            logo = new Image()
            {
                Source = ImageSource.FromResource("TelsaVia.Images.logo.png", Assembly.GetExecutingAssembly()),
                WidthRequest = 160,
                Margin = new Thickness(10, 50, 0, 30),
            };

            // The four caption labels are end-aligned so their text ends next to the control in
            // the neighbouring grid column.
            Lcountry = new Label()
            {
                Text = "Country",
                Margin = new Thickness(0, 5, 5, 0),
                HorizontalTextAlignment = TextAlignment.End
            };

            Llang = new Label()
            {
                Text = "Language",
                Margin = new Thickness(0, 5, 5, 0),
                HorizontalTextAlignment = TextAlignment.End
            };

            Lusername = new Label()
            {
                Text = "Username",
                Margin = new Thickness(0, 5, 5, 0),
                HorizontalTextAlignment = TextAlignment.End
            };

            Lpassword = new Label()
            {
                Text = "Password",
                Margin = new Thickness(0, 5, 5, 0),
                HorizontalTextAlignment = TextAlignment.End
            };

            // Both pickers start with no items; the API response in the try block below fills
            // them.
            country = new BetterPicker()
            {
                Title = "Country",
                TextColor = Color.Black,
                BackgroundColor = Color.Transparent,
                FontSize = 15,
                Margin = new Thickness(10, 0, 10, 0)
            };

            lang = new BetterPicker()
            {
                Title = "Language",
                TextColor = Color.Black,
                BackgroundColor = Color.Transparent,
                FontSize = 15,
                Margin = new Thickness(10, 0, 10, 0),
            };

            username = new Entry()
            {
                PlaceholderColor = Color.Black,
                TextColor = Color.Black,
                FontSize = 15,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(10, 0, 10, 0),
            };

            // IsPassword masks the typed characters; the other settings match the username entry.
            password = new Entry()
            {
                IsPassword = true,
                PlaceholderColor = Color.Black,
                TextColor = Color.Black,
                FontSize = 15,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(10, 0, 10, 0),
            };

            // Tapping passes the address to Launcher.OpenAsync, which opens it outside the app;
            // the command does not wait for the returned task.
            fpassword = new Label()
            {
                Text = "Forgot Password",
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Maroon,
                FontSize = 12,
                Margin = new Thickness(0, 0, 0, 0),
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        Command = new Command(() =>
                        {
                            Launcher.OpenAsync(new Uri("https://admin.school.example/ebook/forgotPassword.php"));
                        }),
                    }
                }
            };

            // The click handler is attached further down, after the API call has run.
            btn = new Button()
            {
                Text = "Login",
                TextColor = Color.White,
                WidthRequest = 260,
                BackgroundColor = Color.FromHex("#9c9c9c"),
                CornerRadius = 20,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0),
            };

            logoFsu = new Image()
            {
                Source = ImageSource.FromResource("TelsaVia.Images.Register.gif", Assembly.GetExecutingAssembly()),
                WidthRequest = 40,
                HorizontalOptions = LayoutOptions.End,
            };

            fsu = new Label()
            {
                Text = "Student first time registration",
                FontSize = 15,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 20, 0, 20),
                TextColor = Color.Maroon,
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        Command = new Command(() =>
                        {
                            Launcher.OpenAsync(new Uri("https://admin.school.example/ebook/registration/Registration2.php"));
                        })
                    }
                }
            };

            fsu2 = new Label()
            {
                FontSize = 15,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 20, 0, 20),
            };

            // The footer link labels use the same tap pattern and are laid out side by side in
            // subContent.
            trade = new Label()
            {
                Text = "Northwind Trademarks",
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Maroon,
                FontSize = 12,
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        Command = new Command(() =>
                        {
                            Launcher.OpenAsync(new Uri("https://www.school.example/page/53/0/trademarks"));
                        }),
                    }
                }
            };

            policies = new Label()
            {
                Text = "Privacy Policies",
                FontSize = 12,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Maroon,
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        Command = new Command(() =>
                        {
                            Launcher.OpenAsync(new Uri("https://www.school.example/page/34/0/privacy-policy"));
                        }),
                    }
                }
            };

            tac = new Label()
            {
                Text = "Terms & Conditions",
                FontSize = 12,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Maroon,
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        Command = new Command(() =>
                        {
                            Launcher.OpenAsync(new Uri("https://www.school.example/page/35/0/terms-conditions"));
                        }),
                    }
                }
            };

            cpr = new Label()
            {
                Text = "Northwind Education Group © Copyright",
                FontSize = 16,
                Margin = new Thickness(0, 100, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black
            };

            // The negative top margin of 30 pulls the version label up so it overlaps the bottom
            // of contentGrid, right-aligned with 5 units of spacing.
            ver = new Label()
            {
                Text = "VERSION : " + Config.VERSION,
                FontSize = 16,
                Margin = new Thickness(0, -30, 5, 0),
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Color.Black
            };

            // langList is created before the API call so both branches below can read it. It maps
            // a language code to its decoded display name.
            langList = new Dictionary<string, string>();

            // Hides the bar only while the page is hosted in a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);

            current_data = xobj;
            // Both handlers are attached before any items are added and before SelectedIndex is
            // set at the end, so that final selection triggers them.
            lang.SelectedIndexChanged += Lang_SelectedIndexChanged;
            country.SelectedIndexChanged += Country_SelectedIndexChanged;

            // The idiom is checked first, so every phone, iPhone included, gets the narrow side
            // columns, and the iOS branch is reached only by non-phone iOS devices. Star widths
            // are shares: 1:15:1 gives the middle column 15/17, about 88% of the width; 2:5:2
            // gives 5/9, about 56%; 2:9:2 gives 9/13, about 69%.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                contentGrid = new Grid
                {
                    ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(15, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
                };
            }
            else if(Device.RuntimePlatform == "iOS")
            {
                contentGrid = new Grid
                {
                    ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }
                }
                };
            }
            else
            {
                contentGrid = new Grid
                {
                    ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(9, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }
                }
                };
            }
            

            try
            {
                var action = new Dictionary<string, string>();
                action.Add("action", "cnl_list");
                action.Add("country", "");

                // The body serializes to {"action":"cnl_list","country":""}.
                string jsonrequest = JsonConvert.SerializeObject(action);

                WebClient client = new WebClient();
                // UploadString posts the JSON synchronously to the address from Config.Api() and
                // returns the reply body. Untyped parsing yields dynamic JSON tokens, so members
                // such as res.status are bound at run time, and a reply that is not JSON throws
                // into the catch below.
                dynamic res = JsonConvert.DeserializeObject(client.UploadString(Config.Api(), jsonrequest));

                // Any status other than the exact string "success" takes the else branch.
                if (Convert.ToString(res.status) == "success")
                {
                    countryName = new Dictionary<string, string>();

                    // Each country string is stored as both key and value, so countryName acts as
                    // a set of names. A repeated name makes Add throw ArgumentException, which
                    // jumps to the catch and leaves the pickers only partly filled.
                    for (int i = 0; i < res.data.countries.Count; i++)
                    {
                        countryName.Add(Convert.ToString(res.data.countries[i]), Convert.ToString(res.data.countries[i]));
                        this.country.Items.Add(Convert.ToString(res.data.countries[i]));
                    }

                    for (int i = 0; i < res.data.languages.Count; i++)
                    {
                        // The language name arrives Base64-encoded and is decoded as UTF-8 bytes
                        // for display. Invalid Base64 throws FormatException, which the catch
                        // below handles.
                        string language = 
                            System.Text.Encoding.UTF8.GetString(
                                Convert.FromBase64String(
                                    Convert.ToString(res.data.languages[i].name)
                                )
                            );

                        lang.Items.Add(language);
                        // Each decoded name goes into the picker and, keyed by its code, into
                        // langList. A repeated code makes Add throw, and the loop stops there.
                        langList.Add(Convert.ToString(res.data.languages[i].code), language);
                    }
                }
                else
                {
                    // On a non-success status, the country picker gets a single "No data" entry.
                    countryName = new Dictionary<string, string>
                    {
                        { "No data", "Null" }
                    };

                    foreach (var i in countryName.Keys)
                    {
                        country.Items.Add(i);
                    }

                    foreach (var i in langList.Keys)
                    {
                        lang.Items.Add(i);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure in the try ends up here, and the connectivity check only chooses
                // the message. With internet access the exception text is shown; otherwise a
                // prompt to check the connection appears. DisplayAlert is not awaited, so the page
                // is still built.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    DisplayAlert("Oops something went wrong", ex.Message, "Ok");
                }
                else
                {
                    DisplayAlert("", "Please check your internet connection", "OK");
                }
            }

            this.btn.Clicked += OnButton_Clicked;

            // One row with four equal columns: the three footer links and the forgot-password link
            // each take a quarter of the width.
            Grid subContent = new Grid
            {
                Margin = new Thickness(0, 10, 0, 30),
                RowDefinitions =
                {
                    new RowDefinition()
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition(),
                    new ColumnDefinition(),
                    new ColumnDefinition(),
                    new ColumnDefinition()
                },
                Children =
                {
                    {trade, 0, 0},
                    {policies, 1, 0},
                    {tac, 2, 0},
                    {fpassword, 3, 0},
                }
            };

            // Five fixed 40-unit rows, 200 units in total, and three equal 4* columns of one third
            // each. Captions sit in column 0 and controls in column 1, while column 2 stays empty
            // and keeps the controls off the right edge.
            Grid content = new Grid
            {
                Margin = new Thickness(0, 0, 0, 10),
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(40) },
                    new RowDefinition {Height = new GridLength(40) },
                    new RowDefinition {Height = new GridLength(40) },
                    new RowDefinition {Height = new GridLength(40) },
                    new RowDefinition {Height = new GridLength(40) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) }
                },
                Children = {
                    // Row 1
                    { Lcountry, 0, 0}, { country, 1, 0 },

                    // Row 2
                    { Llang, 0, 1} ,{ lang, 1, 1 },

                    // Row 3
                    { Lusername, 0, 2 }, { username, 1, 2 },

                    // Row 4
                    { Lpassword, 0, 3 },{ password, 1, 3 },

                    // Row 5
                    { myTime, 1, 4 }
                }
            };

            Frame frame = new Frame
            {
                BackgroundColor = Color.Transparent,
                Content = new StackLayout
                {
                    Children =
                    {
                        logo,
                        content,
                        btn,
                        indicator,
                        subContent,
                        fsu,
                        cpr
                    }
                }
            };

            // The frame goes into the middle column, so the two side columns chosen above act as
            // margins.
            contentGrid.Children.Add(frame, 1, 0);

            // The scroll view lets the tall stack scroll on short screens. The version label sits
            // outside contentGrid, directly below it.
            ScrollView scrollView = new ScrollView
            {
                Content = new StackLayout()
                {
                    Children = { contentGrid, ver }
                }
            };

            Content = scrollView;

            // When a picker has items, moving SelectedIndex from its initial -1 to 0 raises
            // SelectedIndexChanged. The handlers attached above therefore run for the first
            // language and then the first country, in that order.
            lang.SelectedIndex = 0;

            country.SelectedIndex = 0;

            // A hidden element takes no space in the frame's stack, so the button sits directly
            // above the footer links until the indicator is shown.
            this.indicator.IsVisible = false;
        }
    }
}
