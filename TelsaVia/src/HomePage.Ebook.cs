/*
 * Signs the current session into the ebook platform. It builds a JSON request from the session
 * credentials and device details and posts it to the API. On a "success" status it copies the
 * returned values into Session and replaces the app's main page; otherwise it shows the server's
 * message.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.CompilerServices;
using TelsaVia.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Dynamic;
using System.Net;

namespace TelsaVia
{
    public partial class HomePage : ContentPage
    {
        
        public async System.Threading.Tasks.Task EbookSignInAsync(){                  
                try{

                // ExpandoObject members serialize as JSON properties under these exact names, and
                // the nested device object becomes a nested JSON object.
                dynamic user = new ExpandoObject();
                user.action = "ebook";
                user.username = Session.username;
                user.password = Session.password;
                user.language = Session.language;
                user.country = Session.country;
                user.device = new ExpandoObject();
                user.device.dev_id = DevInfo.id;
                user.device.dev_manufacture = DevInfo.manufacture;
                user.device.dev_os = DevInfo.os;
                user.device.dev_idiom = DevInfo.idiom;
                user.device.dev_model = DevInfo.model;
                user.device.dev_type = DevInfo.type;
                user.device.latitude = Session.latitude;
                user.device.longitude = Session.longitude;
                // Joins the two values with a comma, so 12.5 and 77.1 give "12.5,77.1".
                user.device.coordinates = Session.latitude+","+Session.longitude;
                string body = JsonConvert.SerializeObject(user);

                var client = new WebClient();
                // The upload is awaited, so the page stays responsive during the exchange; a
                // network or HTTP error throws and ends up in the catch below.
                var answer = await client.UploadStringTaskAsync(Config.Api(), body);
                
                // Untyped parse, so a missing field only fails when it is read below, and that
                // error lands in the catch.
                dynamic data = JsonConvert.DeserializeObject(answer); 
                
                // Only the exact, case-sensitive string "success" counts; any other status goes to
                // the alert branch.
                if(Convert.ToString(data.status) =="success"){
                            Session.channelId = Convert.ToString(data.data.channel);
                            Session.channelWeb = Convert.ToString(data.data.webChannel);
                            Session.key = Convert.ToString(data.data.token);
                            Session.classId = Convert.ToString(data.data.classid);
                            Session.server = Convert.ToString(data.data.socket);
                            Session.loginType = Convert.ToString(data.data.loginType);
                            Session.franchise = Convert.ToString(data.data.franchise);
                            Session.platform = "ebook";

                            // The new page is kept in StaticPage.home and also becomes the root of
                            // a fresh NavigationPage, which drops the current page stack.
                            StaticPage.home = new Home2(); 
                            App.Current.MainPage = new NavigationPage(StaticPage.home);                            
                }else{                
                    await DisplayAlert("error", Convert.ToString(data.message), "ok");
                }   
                }catch(Exception ex){
                     await DisplayAlert("Opps something went wrong", ex.Message, "Ok");
                }
        }              
        }
}
