/*
 * Signs the session's user into the "ebook" platform by posting a JSON body of credentials, locale
 * and device and location details to the configured API endpoint. On a "success" status, values
 * from the response's data object are copied into Session, and the app's root page is replaced
 * with a new Home2 inside a NavigationPage. Any other status shows the server's message, and any
 * exception is caught and shown as an alert.
 */
using TelsaVia.Pages;
using Newtonsoft.Json;
using System;
using System.Dynamic;
using System.Net;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelsaVia
{
    public partial class HomePageTeacher : ContentPage
    {
        public async void EbookSignIn()
        {
            try
            {
                WebClient wc = new WebClient();
                dynamic data = new ExpandoObject();
                data.action = "ebook";
                data.username = Session.username;
                data.password = Session.password;
                data.language = Session.language;
                data.country = Session.country;
                // A nested ExpandoObject serializes as a nested "device" JSON object within the
                // request body.
                data.device = new ExpandoObject();
                data.device.dev_id = DevInfo.id;
                data.device.dev_manufacture = DevInfo.manufacture;
                data.device.dev_os = DevInfo.os;
                data.device.dev_idiom = DevInfo.idiom;
                data.device.dev_model = DevInfo.model;
                data.device.dev_type = DevInfo.type;
                data.device.latitude = Session.latitude;
                data.device.longitude = Session.longitude;
                // Joins the two values with a comma, so a latitude of 12.5 and a longitude of 77.6
                // become "12.5,77.6".
                data.device.coordinates = Session.latitude + "," + Session.longitude;
                string info = JsonConvert.SerializeObject(data);
                // UploadString sends a POST by default and blocks until the response arrives,
                // since nothing is awaited before it.
                var responseString = wc.UploadString(Config.Api(), info);
                dynamic result = JsonConvert.DeserializeObject(responseString);
                // Any status other than "success", including a missing one, falls through to the
                // message alert.
                if (Convert.ToString(result.status) == "success")
                {
                    Session.channelId = Convert.ToString(result.data.channel);
                    Session.channelWeb = Convert.ToString(result.data.webChannel);
                    Session.key = Convert.ToString(result.data.token);
                    Session.classId = Convert.ToString(result.data.classid);
                    Session.server = Convert.ToString(result.data.socket);
                    Session.loginType = Convert.ToString(result.data.loginType);
                    Session.franchise = Convert.ToString(result.data.franchise);
                    Session.platform = "ebook";
                    StaticPage.home = new Home2();
                    // Wrapping Home2 in a NavigationPage lets later pages be pushed on top of the
                    // new root.
                    Application.Current.MainPage = new NavigationPage(StaticPage.home);
                }
                else
                {
                    await DisplayAlert("success", Convert.ToString(result.message), "ok");
                }
            }
            catch (Exception ex)
            {
                // Catches network failures, malformed JSON and missing members on the dynamic
                // result alike.
                await DisplayAlert("Opps something went wrong", ex.Message, "Ok");
            }
        }
    }
}
