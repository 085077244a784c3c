using Xamarin.Forms;

namespace TelsaVia
{
    /// <summary>
    /// The web view that plays the platforms' pages with WebRTC; the platform's renderer grants it
    /// the camera and microphone.
    /// </summary>
    public class XFWVWebRTC : WebView
    {
    }
}
