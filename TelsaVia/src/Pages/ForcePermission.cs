/*
 * Builds a page that asks for camera and location permission before moving on to the Login page.
 * The constructor reads each permission's current status. If a permission is already granted, its
 * switch starts on and the Continue button is enabled. Turning a switch on enables the button and
 * calls PermitCamera or PermitLocation, which request the permission through
 * Utils.CheckPermissions and set the switch back off if it is refused. Continue replaces the
 * application's main page with a new Login.
 */
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelsaVia.Pages
{
    public class ForcePermission : ContentPage
    {
        /// <summary>
        /// Created disabled; enabled once either permission is found granted or either switch is
        /// turned on.
        /// </summary>
        Button btn;
        public ForcePermission()
        {
            btn = new Button
            {
                Text = "Continue",
                TextColor = Color.White,
                BackgroundColor = Color.Gray,
                Margin = new Thickness(0, 30),
                Command = new Command(()=> {
                    // Replaces the whole main page rather than pushing, so the user cannot
                    // navigate back here.
                    Application.Current.MainPage = new Login(null);
                }),
                IsEnabled = false
            };

           

            Switch eCamera;
            Switch location;

            NavigationPage.SetHasNavigationBar(this, false);

            // Picks the background image by platform: one resource for iOS and another for every
            // other platform.
            BackgroundImageSource = ImageSource.FromResource(Device.RuntimePlatform == Device.iOS ? "TelsaVia.Images.ebookbgios.png" : "TelsaVia.Images.roribak.png");

            Grid grid;

            // Star widths centre the content in the middle column. A tablet gives it 15 of 17
            // parts, iOS phones 5 of 9, and other phones 6 of 12, which is half the width.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                grid = new Grid
                {
                    ColumnDefinitions =
                   {
                       new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(15, GridUnitType.Star) },
                       new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                   }
                };
            } else if(Device.RuntimePlatform == Device.iOS)
            {
                grid = new Grid
                {
                    ColumnDefinitions =
                   {
                       new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) },
                       new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }
                   }
                };
            }
            else // android phone
            {
                grid = new Grid
                {
                    ColumnDefinitions =
                   {
                       new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) },
                       new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) }
                   }
                };
            }

            StackLayout stackLayoutInside = new StackLayout
            {
                Children = {
                    new Image {
                        Source = ImageSource.FromResource("TelsaVia.Images.logo.png"),
                        WidthRequest = 160,
                        Margin = new Thickness(30, 50,20,30),
                    }

                }
            };


            // Two equal star columns, with the label on the left and the switch on the right.
            Grid settingGrid = new Grid { 
                RowDefinitions = { new RowDefinition() },
                ColumnDefinitions =
                   {
                       new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                   }
            
            };

            eCamera = new Switch();
            // Blocks on .Result so the switch and button already reflect the granted state when
            // the page is first shown.
            if (CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera).Result == PermissionStatus.Granted)
            {
                eCamera.IsToggled = true;
                btn.IsEnabled = true;
            }
            else
                eCamera.IsToggled = false;

            // Acts only when the switch turns on. When PermitCamera turns it back off, this
            // handler runs again but does nothing.
            eCamera.Toggled += (sender, e) => {
                if (eCamera.IsToggled)
                {
                    btn.IsEnabled = true;
                    PermitCamera(eCamera);
                }
            };

            location = new Switch();
            // Same start-up check as for the camera, applied to location.
            if (CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location).Result == PermissionStatus.Granted)
            {
                location.IsToggled = true;
                btn.IsEnabled = true;
            }
            else
                location.IsToggled = false;

            location.Toggled += (sender, e) => {
                if (location.IsToggled)
                {
                    btn.IsEnabled = true;
                    PermitLocation(location);
                }
            };


            settingGrid.Children.Add(new Label { Text = "Enable Camera & Microphone"}, 0,0);
            settingGrid.Children.Add(eCamera, 1, 0);

            stackLayoutInside.Children.Add(settingGrid);
            stackLayoutInside.Children.Add(btn);

            // Placed in column 1, the middle star column chosen above. Columns 0 and 2 stay empty
            // as margins.
            grid.Children.Add(stackLayoutInside, 1, 0);

            ScrollView scrollView = new ScrollView
            {
                Content = new StackLayout
                {
                   Children = { grid }
                }
            };

            Content = scrollView;

        }

        /// <summary>
        /// Awaits the request, so it runs after the Toggled handler has returned. On refusal it
        /// turns the switch off. On success the button is enabled on the main thread.
        /// </summary>
        async void PermitCamera(Switch toggle)
        {
            var status = await Utils.CheckPermissions(Permission.Camera);
            if (status != PermissionStatus.Granted)
            {
                toggle.IsToggled = false;
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => {
                    btn.IsEnabled = true;
                });
                // The switch is already on at this point, so this leaves the value unchanged and
                // does not raise Toggled again.
                toggle.IsToggled = true;
            }
        }

        /// <summary>
        /// Mirrors PermitCamera for the location permission.
        /// </summary>
        async void PermitLocation(Switch toggle)
        {
            var status = await Utils.CheckPermissions(Permission.Location);
            if (status != PermissionStatus.Granted)
            {
                toggle.IsToggled = false;
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => {
                    btn.IsEnabled = true;
                });
                toggle.IsToggled = true;
            }
        }

        void OnButton_Clicked(object sender, EventArgs e)
        {
        }
    }
}
