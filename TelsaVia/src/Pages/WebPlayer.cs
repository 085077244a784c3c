using Xamarin.Essentials;
using Xamarin.Forms;
using System.Dynamic;

namespace TelsaVia.Pages
{
    /// <summary>
    /// Shows the given url in one XFWVWebRTC view that all WebPlayer pages share.
    /// </summary>
    public class WebPlayer : ContentPage
    {
        /// <summary>
        /// This is a static instance, so each new page changes the Source seen by any earlier page.
        /// </summary>
        public static XFWVWebRTC WebRtcView = new XFWVWebRTC()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };

        public WebPlayer(string url)
        {


            WebRtcView.Source = url;
            this.Content = WebRtcView;
        }
    }
}
