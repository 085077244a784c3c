/*
 * Signs the user in to the homework platform by posting session credentials, locale and device
 * details as JSON to the configured API endpoint. On a "success" status the returned channel,
 * token, class, socket and login fields are copied into Session, and the app's root page becomes a
 * new Home2 inside a navigation page. Any other status shows the server's message, and a thrown
 * exception shows its own message.
 */
using System;
using System.Dynamic;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelsaVia
{
    public partial class HomePage : ContentPage
    {
        public async System.Threading.Tasks.Task HomeworkSignInAsync()
        {
            try
            {
                // ExpandoObject lets the body be built from dynamic members, which JsonConvert
                // writes out as JSON fields of the same names, including the nested device object.
                dynamic bodyRequest = new ExpandoObject();
                bodyRequest.action = "homework";
                bodyRequest.username = Session.username;
                bodyRequest.password = Session.password;
                bodyRequest.language = Session.language;
                bodyRequest.country = Session.country;

                bodyRequest.device = new ExpandoObject();
                bodyRequest.device.dev_id = DevInfo.id;
                bodyRequest.device.dev_manufacture = DevInfo.manufacture;
                bodyRequest.device.dev_os = DevInfo.os;
                bodyRequest.device.dev_idiom = DevInfo.idiom;
                bodyRequest.device.dev_model = DevInfo.model;
                bodyRequest.device.dev_type = DevInfo.type;
                bodyRequest.device.latitude = Session.latitude;
                bodyRequest.device.longitude = Session.longitude;
                // Joins the two values already sent separately, so 12.5 and 7.25 become
                // "12.5,7.25".
                bodyRequest.device.coordinates = Session.latitude + "," + Session.longitude;

                string body = JsonConvert.SerializeObject(bodyRequest);
                var httpClient = new WebClient();
                // The upload is awaited, so the page stays responsive until the server answers; a
                // network or HTTP failure throws and lands in the catch below.
                dynamic result = JsonConvert.DeserializeObject(await httpClient.UploadStringTaskAsync(Config.Api(), body));

                // Convert.ToString turns the dynamic JSON token into a plain string for the
                // comparison, and a missing status does not match.
                if (Convert.ToString(result.status) == "success")
                {
                    Session.channelId = Convert.ToString(result.data.channel);
                    Session.channelWeb = Convert.ToString(result.data.webChannel);
                    Session.key = Convert.ToString(result.data.token);
                    Session.classId = Convert.ToString(result.data.classid);
                    Session.server = Convert.ToString(result.data.socket);
                    Session.loginType = Convert.ToString(result.data.loginType);
                    Session.franchise = Convert.ToString(result.data.franchise);
                    Session.platform = "homework";
                    StaticPage.home = new Pages.Home2();
                    // Setting MainPage replaces the whole navigation stack, so going back cannot
                    // return to the sign-in page.
                    Application.Current.MainPage = new NavigationPage(StaticPage.home);
                }
                else
                {
                    await DisplayAlert(
                        "error",
                        Convert.ToString(result.message),
                        "ok"
                    );
                }
            }
            catch (Exception e)
            {
                await DisplayAlert(
                    "Opps something went wrong",
                    e.Message,
                    "Ok"
                );
            }
        }
    }
}
