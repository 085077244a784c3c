/*
 * When the language picker changes, this handler posts the chosen language code to the API. On
 * success, it fills the login page's labels and button with the server's texts. It also stores
 * more texts on Session for use beyond this page. Every text arrives as Base64 of UTF-8 bytes and
 * is decoded the same way. Failures end in an alert.
 */
using System; using System.Collections.Generic; using System.Dynamic; using System.Linq; using System.Net; using System.Text;
using Xamarin.Forms; using Xamarin.Essentials;

namespace TelsaVia.Pages
{

    public partial class Login : ContentPage
    {
        


        private async void Lang_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // The picker's selected index is used as a position in langList, so the picker
                // items and langList must be in the same order. An index of -1 makes ElementAt
                // throw, which the catch below reports.
                var code = langList.ElementAt(lang.SelectedIndex).Key;

                // An ExpandoObject lets Json.NET write the members added below as JSON properties,
                // giving a body like {"action":"cnl","lang":"..."}.
                dynamic item = new ExpandoObject();
                

               
                item.action = "cnl";
                item.lang = code;
                string json = Newtonsoft.Json.JsonConvert.SerializeObject(item);

                WebClient wc = new WebClient();
                // The upload is awaited, so the page stays responsive until the server answers.
                var response = await wc.UploadStringTaskAsync(Config.Api(), json);

                // A pick made while this request ran sends its own, so this older answer is left.
                if (langList.ElementAt(lang.SelectedIndex).Key != code)
                {
                    return;
                }

                // The reply is read dynamically, so a missing field only fails when it is used.
                dynamic resp = Newtonsoft.Json.JsonConvert.DeserializeObject(response);

                // Any status other than "success" shows the server's message and leaves every text
                // unchanged.
                if (Convert.ToString(resp.status) == "success")
                {
                    // A field that is not valid Base64 throws FormatException partway through.
                    // Texts already assigned keep their new language while the rest stay as
                    // before.
                    title.Text = Encoding.UTF8.GetString(Convert.FromBase64String(Convert.ToString(resp.data.title)));
                    Lcountry.Text = Encoding.UTF8.GetString(Convert.FromBase64String(Convert.ToString(resp.data.countryText)));
                    Llang.Text = Encoding.UTF8.GetString(Convert.FromBase64String(Convert.ToString(resp.data.languageText)));

                    Lusername.Text = Encoding.UTF8.GetString(Convert.FromBase64String(Convert.ToString(resp.data.usernameText)));
                    Lpassword.Text = Encoding.UTF8.GetString(Convert.FromBase64String(Convert.ToString(resp.data.passwordText)));

                    btn.Text = Encoding.UTF8.GetString(Convert.FromBase64String(Convert.ToString(resp.data.loginText)));


                    // Only the code "ar" aligns these four labels to Start. Every other code
                    // aligns them to End, so switching back restores End.
                    if (code == "ar")
                    {
                        Lcountry.HorizontalTextAlignment = TextAlignment.Start;
                        Llang.HorizontalTextAlignment = TextAlignment.Start;
                        Lusername.HorizontalTextAlignment = TextAlignment.Start;
                        Lpassword.HorizontalTextAlignment = TextAlignment.Start;

                    }
                    else
                    {
                        Lcountry.HorizontalTextAlignment = TextAlignment.End;
                        Llang.HorizontalTextAlignment = TextAlignment.End;
                        Lusername.HorizontalTextAlignment = TextAlignment.End;
                        Lpassword.HorizontalTextAlignment = TextAlignment.End;

                    }


                    tac.Text = Encoding.UTF8.GetString(Convert.FromBase64String(Convert.ToString(resp.data.tac)));
                    policies.Text = Encoding.UTF8.GetString(Convert.FromBase64String(Convert.ToString(resp.data.policies)));
                    fpassword.Text = Encoding.UTF8.GetString(Convert.FromBase64String(Convert.ToString(resp.data.fpassword)));
                    trade.Text = Encoding.UTF8.GetString(Convert.FromBase64String(Convert.ToString(resp.data.trademarks)));


                    cpr.Text = Encoding.UTF8.GetString(Convert.FromBase64String(Convert.ToString(resp.data.cpr)));
                    fsu.Text = Encoding.UTF8.GetString(Convert.FromBase64String(Convert.ToString(resp.data.sfr)));

                    // cpr is decoded a second time from the same field used for the cpr label, so
                    // Session.cpr and cpr.Text hold the same string.
                    Session.cpr = Encoding.UTF8.GetString(Convert.FromBase64String(Convert.ToString(resp.data.cpr)));
                    Session.pelsalor = Encoding.UTF8.GetString(Convert.FromBase64String(Convert.ToString(resp.data.pelsalor)));
                    Session.imahomework = Encoding.UTF8.GetString(Convert.FromBase64String(Convert.ToString(resp.data.imahomework)));

                    Session.logout = Encoding.UTF8.GetString(Convert.FromBase64String(Convert.ToString(resp.data.logout)));



                    Session.training = Encoding.UTF8.GetString(Convert.FromBase64String(Convert.ToString(resp.data.training)));
                    Session.url_session_title = Encoding.UTF8.GetString(Convert.FromBase64String(Convert.ToString(resp.data.url_session_title)));
                    Session.url_session_message = Encoding.UTF8.GetString(Convert.FromBase64String(Convert.ToString(resp.data.url_session_message)));
                    Session.url_session_ok = Encoding.UTF8.GetString(Convert.FromBase64String(Convert.ToString(resp.data.url_session_ok)));
                    Session.url_session_no = Encoding.UTF8.GetString(Convert.FromBase64String(Convert.ToString(resp.data.url_session_no)));
                    Session.pelsalor_label = Encoding.UTF8.GetString(Convert.FromBase64String(Convert.ToString(resp.data.pelsalor_label)));



                }
                else
                {
                    DisplayAlert("Error", Convert.ToString(resp.message), "Ok");
                }
            }
            catch (Exception err)
            {
                // This catch reports network, JSON, Base64 and index errors alike, using only the
                // exception's message.
                await DisplayAlert("Oops something went wrong", err.Message, "Ok");
            }
        }


    }
}
