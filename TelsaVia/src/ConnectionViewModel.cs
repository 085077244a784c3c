/*
 * Signs the teacher in to a platform in one call, Search. It builds a request from Session and
 * DevInfo, posts it as JSON to Config.Api() off the main thread, and reads the JSON answer. On a
 * "success" status it copies the answer's data fields into Session and makes a new Home2, kept in
 * StaticPage.home, the root of a fresh NavigationPage. Any other status, and any exception on the
 * way, ends in an alert on NavigatePage, so NavigatePage has to be set before Search runs.
 */
using System;
using System.Dynamic;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace TelsaVia
{
    /// <summary>
    /// Signs the teacher in to the platform chosen on HomePageTeacher while NavigatePage shows it.
    /// </summary>
    public class ConnectionViewModel
    {
        public Page NavigatePage { get; set; }

        /// <summary>
        /// Platform 1 is training, 2 the e-book. Success fills Session and opens Home2 as the root
        /// page; otherwise the server's message shows on NavigatePage.
        /// </summary>
        public async void Search(int platform)
        {
            try
            {
                dynamic request = new ExpandoObject();
                // Any value other than 1, such as 0 or 3, asks for "ebook".
                request.action = platform == 1 ? "training" : "ebook";
                request.username = Session.username;
                request.password = Session.password;
                request.language = Session.language;
                request.country = Session.country;
                request.device = new ExpandoObject();
                request.device.dev_id = DevInfo.id;
                request.device.dev_manufacture = DevInfo.manufacture;
                request.device.dev_os = DevInfo.os;
                request.device.dev_idiom = DevInfo.idiom;
                request.device.dev_model = DevInfo.model;
                request.device.dev_type = DevInfo.type;
                request.device.latitude = Session.latitude;
                request.device.longitude = Session.longitude;
                request.device.coordinates = Session.latitude + "," + Session.longitude;
                string body = JsonConvert.SerializeObject(request);

                // The request runs off the main thread, so the connect page shows meanwhile.
                string answer = await Task.Run(() => new WebClient().UploadString(Config.Api(), body));
                dynamic result = JsonConvert.DeserializeObject(answer);

                // Only the exact status "success" signs in; any other status shows the server's
                // message instead.
                if (Convert.ToString(result.status) == "success")
                {
                    Session.channelId = Convert.ToString(result.data.channel);
                    Session.channelWeb = Convert.ToString(result.data.webChannel);
                    Session.key = Convert.ToString(result.data.token);
                    Session.classId = Convert.ToString(result.data.classid);
                    Session.server = Convert.ToString(result.data.socket);
                    Session.loginType = Convert.ToString(result.data.loginType);
                    Session.franchise = Convert.ToString(result.data.franchise);
                    // Session.platform keeps the action word, "training" or "ebook", not the
                    // number passed in.
                    Session.platform = request.action;
                    StaticPage.home = new Pages.Home2();
                    // Setting MainPage replaces the whole page tree, so Back can't return to the
                    // pages shown before sign-in.
                    Application.Current.MainPage = new NavigationPage(StaticPage.home);
                }
                else
                {
                    await NavigatePage.DisplayAlert("error", Convert.ToString(result.message), "ok");
                }
            }
            catch (Exception ex)
            {
                // A failed upload, an answer that isn't JSON, and a success answer without a data
                // object all end here, and Session fields copied before the failing step keep
                // their new values.
                await NavigatePage.DisplayAlert("Opps something went wrong", ex.Message, "Ok");
            }
        }
    }
}
