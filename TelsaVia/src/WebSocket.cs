using System;
using System.Linq;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TelsaVia
{
    /// <summary>
    /// The one live link the app keeps to Session.server. All members are static, so every page
    /// shares it; a new instance only connects it.
    /// </summary>
    public class WebSocket
    {
        static ClientWebSocket link;

        public WebSocket()
        {
            Connect();
        }

        /// <summary>
        /// Opens the link where it isn't open. A bare host, such as the default Session.server,
        /// means wss://host. On success the online checks start again and the lost page is taken
        /// off; a failure leaves the link offline.
        /// </summary>
        public static void Connect()
        {
            if (IsOnline())
            {
                return;
            }
            try
            {
                var address = Session.server.Contains("://") ? Session.server : "wss://" + Session.server;
                var socket = new ClientWebSocket();
                socket.ConnectAsync(new Uri(address), CancellationToken.None).Wait();
                link = socket;
                // Reading keeps going so that a drop by the server closes the link and is seen.
                Task.Run(() => Read(socket));
                Pages.Home2.StartAlready = true;
                var lost = StaticPage.lostPage;
                Device.BeginInvokeOnMainThread(() =>
                {
                    var navigation = Application.Current.MainPage.Navigation;
                    if (navigation.ModalStack.Contains(lost))
                    {
                        navigation.PopModalAsync();
                    }
                });
            }
            catch (Exception e)
            {
                Console.WriteLine("WebSocket: " + (e.InnerException ?? e).Message);
            }
        }

        static async Task Read(ClientWebSocket socket)
        {
            var buffer = new ArraySegment<byte>(new byte[1024]);
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    await socket.ReceiveAsync(buffer, CancellationToken.None);
                    if (socket.State == WebSocketState.CloseReceived)
                    {
                        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                    }
                }
            }
            catch (Exception)
            {
                socket.Abort();
            }
        }

        public static bool IsOnline()
        {
            return link != null && link.State == WebSocketState.Open;
        }

        public static void Close()
        {
            var socket = link;
            link = null;
            if (socket != null && socket.State == WebSocketState.Open)
            {
                socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait();
            }
        }
    }
}
