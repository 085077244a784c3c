using Xamarin.Forms;

namespace TelsaVia
{
    /// <summary>
    /// A web view that loads the address given as Url.
    /// </summary>
    public class XFWKWebView : WebView
    {
        public string Url
        {
            get { return (Source as UrlWebViewSource)?.Url; }
            set { Source = value; }
        }
    }
}
