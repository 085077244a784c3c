/*
 * Signs the user in with two requests to the same API endpoint. The first sends the app version
 * and chosen language, and only a "success" status lets the flow continue. The second sends the
 * credentials, country, device details and current position. On success, the reply fills the
 * static Session fields and picks the next root page. Each failure branch shows an alert and
 * brings the button back, and exceptions land in the single catch block.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Dynamic;

namespace TelsaVia.Pages
{
    public partial class Login : ContentPage
    {
        private async void Btn_Clicked(object sender, EventArgs e)
        {
            
            // An empty or null field stops here before any network call. The indicator is hidden
            // and the button shown again, the same reset each later failure branch repeats.
            if (string.IsNullOrEmpty(username.Text) || string.IsNullOrEmpty(password.Text))
            {
                 await DisplayAlert("", "Please complete all the field", "OK");
                indicator.IsVisible = false;
                indicator.IsRunning = false;
                btn.IsVisible = true;
                return;
            }
            try
            {
                // Json.NET serializes the ExpandoObject's members as a flat JSON object with
                // action, username, version and language keys.
                dynamic data = new ExpandoObject();
                data.action = "android_version";
                data.username = username.Text;
                data.version = Config.VERSION;
                // The picker's selected index picks the entry in langList. With no selection the
                // index is -1, so ElementAt throws and the catch block reports it.
                data.language = langList.ElementAt(lang.SelectedIndex).Key;

                String json = JsonConvert.SerializeObject(data);
                WebClient webClient = new WebClient();
                // The upload is awaited, so the page stays responsive until the server answers;
                // network errors surface as exceptions caught below.
                dynamic result = JsonConvert.DeserializeObject(await webClient.UploadStringTaskAsync(Config.Api(), json));

                // The status is compared as a string, so only exactly "success" passes; anything
                // else goes to the Base64 message branch.
                if (Convert.ToString(result.status) == "success")
                {
                    // The cached position is read first; with none cached, a fresh fix is taken.
                    // Login asks for location services only when neither gives a position.
                    var location = await Geolocation.GetLastKnownLocationAsync() ?? await Geolocation.GetLocationAsync();
                    // Without a position there are no coordinates to send, so login is not
                    // attempted.
                    if (location != null)
                    {
                        dynamic data2 = new ExpandoObject();
                        data2.action = "login";
                        data2.username = username.Text;
                        data2.password = password.Text;
                        data2.country = country.SelectedItem;
                        data2.language = langList.ElementAt(lang.SelectedIndex).Key;
                        // Device details go in a nested object, so the JSON carries a "device"
                        // member holding id, maker, OS, idiom, model, type and position.
                        data2.device = new ExpandoObject();
                        data2.device.dev_id = DevInfo.id;
                        data2.device.dev_manufacture = DevInfo.manufacture;
                        data2.device.dev_os = DevInfo.os;
                        data2.device.dev_idiom = DevInfo.idiom;
                        data2.device.dev_model = DevInfo.model;
                        data2.device.dev_type = DevInfo.type;
                        data2.device.latitude = location.Latitude;
                        data2.device.longitude = location.Longitude;
                        // Combined "lat,long" form, e.g. 1.5 and 103.8 give "1.5,103.8", with a
                        // decimal point whatever the device culture.
                        data2.device.coordinates = location.Latitude.ToString(CultureInfo.InvariantCulture) + "," + location.Longitude.ToString(CultureInfo.InvariantCulture);

                        String json2 = JsonConvert.SerializeObject(data2);
                        WebClient webClient2 = new WebClient();
                        dynamic result2 = JsonConvert.DeserializeObject(await webClient2.UploadStringTaskAsync(Config.Api(), json2));

                        // Only this second "success" fills the session. Other statuses show the
                        // server's message as plain text, unlike the Base64 message of the version
                        // check.
                        if (Convert.ToString(result2.status) == "success")
                        {
                            Session.username = username.Text;
                            Session.password = password.Text;
                            Session.language = langList.ElementAt(lang.SelectedIndex).Key;
                            Session.country = country.SelectedItem.ToString();
                            Session.latitude = location.Latitude.ToString(CultureInfo.InvariantCulture);
                            Session.longitude = location.Longitude.ToString(CultureInfo.InvariantCulture);
                            // The reply's data object supplies the token, kept as Session.key, and
                            // the remaining session fields, each converted to string.
                            Session.key = Convert.ToString(result2.data.token);
                            Session.loginType = Convert.ToString(result2.data.loginType);
                            Session.classId = Convert.ToString(result2.data.classId);
                            Session.channelWeb = Convert.ToString(result2.data.webChannel);
                            Session.franchise = Convert.ToString(result2.data.franchise);
                            Session.server = Convert.ToString(result2.data.socket);
                            Session.masterId = Convert.ToString(result2.data.masterId);

                            // Trial accounts get Home2 inside a NavigationPage, kept in
                            // StaticPage.home. Otherwise only a realtype of "student" gets
                            // HomePage, set as root without a navigation wrapper, and every other
                            // type falls back to Home2.
                            if (Convert.ToString(result2.data.istrial) == "yes")
                            {
                                StaticPage.home = new Home2();
                                Application.Current.MainPage = new NavigationPage(StaticPage.home);
                            }
                            else
                            {
                                if (Convert.ToString(result2.data.realtype) == "student")
                                {
                                    Application.Current.MainPage = new HomePage();
                                }
                                else
                                {
                                    StaticPage.home = new Home2();
                                    Application.Current.MainPage = new NavigationPage(StaticPage.home);
                                }
                            }

                        }
                        else
                        {
                            DisplayAlert("", Convert.ToString(result2.message), "OK");
                            indicator.IsVisible = false;
                            indicator.IsRunning = false;
                            btn.IsVisible = true;
                        }

                    }
                    else
                    {
                        await DisplayAlert("", "Please enable your location services", "OK");
                        indicator.IsVisible = false;
                        indicator.IsRunning = false;
                        btn.IsVisible = true;

                    }
                }
                else
                {
                    // The message is Base64-decoded to bytes and read as UTF-8 before display. A
                    // message that is not valid Base64 throws FormatException and reaches the
                    // catch block.
                    await DisplayAlert("", Encoding.UTF8.GetString(Convert.FromBase64String(Convert.ToString(result.message))), "OK");
                    indicator.IsVisible = false;
                    indicator.IsRunning = false;
                    btn.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                // JSON parsing, network and location errors from anywhere in the try block end
                // here, shown with the exception's own message.
                btn.IsVisible = true;
                indicator.IsVisible = false;
                await DisplayAlert("Opps something went wrong", ex.Message, "Ok");
            }
        }
    }
}
