// The stand-in tablet's platform services for Xamarin.Forms: an Android runtime whose main thread is
// the Tablet's queue. Measuring, theming and storage, which need a renderer, answer plain defaults.
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TabletHost
{
    class PlatformServices : IPlatformServices
    {
        /// <summary>
        /// Android checks for its UI looper, but here only a thread named "main", the Tablet's
        /// queue, counts.
        /// </summary>
        public bool IsInvokeRequired => Thread.CurrentThread.Name != "main";

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action)
        {
            Tablet.Post(action);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Tablet.Post(() =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }), null, interval, interval);
        }

        public Ticker CreateTicker()
        {
            return new StillTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "");
            }
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            return 14;
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            // Android fetches the URI, but this returns an empty stream for every address.
            return Task.FromResult(Stream.Null);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            throw new NotSupportedException();
        }

        public void OpenUriAction(Uri uri)
        {
            // Android would open the URI in another app, but here it is only printed.
            Console.WriteLine("opens " + uri);
        }

        public void QuitApplication()
        {
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(100, 40));
        }

        /// <summary>
        /// Animations don't run without a renderer.
        /// </summary>
        class StillTicker : Ticker
        {
            protected override void EnableTimer()
            {
            }

            protected override void DisableTimer()
            {
            }
        }
    }
}
