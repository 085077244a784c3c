/*
 * Sends the stored teacher credentials, locale and device details to the API as a "training"
 * request. On a "success" status it copies the returned channel, token, class and socket values
 * into Session, then swaps the app's main page for a new home page. Any other status shows the
 * server's message in an alert, and exceptions show their text.
 */
using System;
using Newtonsoft.Json;
using System.Net;
using System.Dynamic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelsaVia
{
    public partial class HomePageTeacher : ContentPage
    {
       
        /// <summary>
        /// Being async void, callers cannot await it, so every failure is handled by the catch
        /// below.
        /// </summary>
        async void TrainingSignIn()
        {
          
            try
            {
                dynamic parameter = new ExpandoObject();
                parameter.action = "training";
                parameter.username = Session.username;
                parameter.password = Session.password;
                parameter.language = Session.language;
                parameter.country = Session.country;

                // This becomes a nested "device" object in the JSON body.
                parameter.device = new ExpandoObject();
                parameter.device.dev_id = DevInfo.id;
                parameter.device.dev_manufacture = DevInfo.manufacture;
                parameter.device.dev_os = DevInfo.os;
                parameter.device.dev_idiom = DevInfo.idiom;
                parameter.device.dev_model = DevInfo.model;
                parameter.device.dev_type = DevInfo.type;
                parameter.device.latitude = Session.latitude;
                parameter.device.longitude = Session.longitude;
                // For example, latitude 12.5 and longitude 7.25 give "12.5,7.25".
                parameter.device.coordinates = (Session.latitude + "," + Session.longitude);


                string json = JsonConvert.SerializeObject(parameter);

                WebClient client = new WebClient();
                // The POST waits for the full reply, which is parsed into a dynamic JSON object
                // read by member name below.
                dynamic result = JsonConvert.DeserializeObject(client.UploadString(Config.Api(), json));

                if (Convert.ToString(result.status) == "success")
                {
                    Session.channelId = Convert.ToString(result.data.channel);
                    Session.channelWeb = Convert.ToString(result.data.webChannel);
                    Session.key = Convert.ToString(result.data.token);
                    Session.classId = Convert.ToString(result.data.classid);
                    Session.server = Convert.ToString(result.data.socket);
                    Session.loginType = Convert.ToString(result.data.loginType);
                    Session.franchise = Convert.ToString(result.data.franchise);
                    Session.platform = "training";
                    // The home page is built only after Session is filled.
                    StaticPage.home = new TelsaVia.Pages.Home2();


                    // Replacing MainPage drops the current navigation stack, so this page leaves
                    // view.
                    Application.Current.MainPage = new NavigationPage(StaticPage.home);

                }
                else
                {
                    await DisplayAlert("error", Convert.ToString(result.message), "ok");
                }
            }


            catch (Exception e)
            {
                // Network errors, unparsable replies and failed conversions of reply fields all
                // land here.
                await DisplayAlert("Opps something went wrong", e.Message, "Ok");
            }
        }

    }
}
