// Stand-in for the Android tablet that runs TelsaVia (the Android head's LoadApplication(new App())
// can't run here). It does a renderer's part and no more: one main thread, the platform services
// Xamarin.Forms asks for, pages shown and sent Appearing, alerts answered, web views that navigate,
// and a console that prints the shown page and reads typed commands.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TelsaVia;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TabletHost
{
    public static class Tablet
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Thread main;
        static bool? nextAnswer;
        static List<Element> items = new List<Element>();
        static List<string> lines = new List<string>();
        static readonly Dictionary<WebView, List<string>> histories = new Dictionary<WebView, List<string>>();

        /// <summary>
        /// The page on the screen: the top modal page, else the main page (a NavigationPage's
        /// current page).
        /// </summary>
        public static Page Shown { get; private set; }

        /// <summary>
        /// The shown page's items as last printed, numbered from 1 in the commands.
        /// </summary>
        public static IReadOnlyList<string> Lines => lines;

        public static void Main(string[] args)
        {
            Start();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Command(line);
            }
            // Without a keyboard, what the last command started is given time to finish.
            Thread.Sleep(2000);
            Command("show");
        }

        /// <summary>
        /// Sets Config.SERVER from TELSAVIA_SERVER, then creates the app and sends it Start.
        /// </summary>
        public static void Start()
        {
            if (main == null)
            {
                main = new Thread(() =>
                {
                    SynchronizationContext.SetSynchronizationContext(new MainContext());
                    foreach (var action in queue.GetConsumingEnumerable())
                    {
                        try
                        {
                            action();
                            Refresh(false);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("! " + e);
                        }
                    }
                }) { IsBackground = true, Name = "main" };
                main.Start();
                MessagingCenter.Subscribe<Page, AlertArguments>(queue, Page.AlertSignalName, Alert);
                new Timer(_ => Post(() => { }), null, 200, 200);
            }
            Invoke(() =>
            {
                Device.PlatformServices = new PlatformServices();
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                Device.SetIdiom(TargetIdiom.Tablet);
                var server = Environment.GetEnvironmentVariable("TELSAVIA_SERVER");
                if (!string.IsNullOrEmpty(server))
                {
                    Config.SERVER = server;
                }
                Shown = null;
                new App().SendStart();
                return 0;
            });
        }

        public static void Post(Action action)
        {
            queue.Add(action);
        }

        /// <summary>
        /// Runs the function on the main thread and returns its result.
        /// </summary>
        public static T Invoke<T>(Func<T> function)
        {
            if (Thread.CurrentThread == main)
            {
                return function();
            }
            var done = new TaskCompletionSource<T>();
            Post(() =>
            {
                try
                {
                    var result = function();
                    Refresh(false);
                    done.SetResult(result);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task.Result;
        }

        /// <summary>
        /// Runs one typed command on the main thread: tap N, type N text, pick N index, toggle N,
        /// answer yes|no, back, resume or show.
        /// </summary>
        public static void Command(string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            Invoke(() =>
            {
                var item = words.Length > 1 && int.TryParse(words[1], out var n) && n >= 1 && n <= items.Count ? items[n - 1] : null;
                switch (words[0])
                {
                    case "tap" when item is Button button:
                        if (button.IsEnabled)
                        {
                            button.SendClicked();
                        }
                        else
                        {
                            Console.WriteLine("(disabled)");
                        }
                        break;
                    case "tap" when item != null:
                        var view = item;
                        while (view != null && !(view is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()))
                        {
                            view = view.Parent;
                        }
                        ((View)view)?.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped((View)view);
                        break;
                    case "type" when item is Entry entry:
                        entry.Text = words.Length > 2 ? words[2] : "";
                        break;
                    case "type" when item is WebView web && words.Length > 2:
                        // The user follows a link to that address.
                        Load(web, words[2], true);
                        break;
                    case "pick" when item is Picker picker && words.Length > 2:
                        picker.SelectedIndex = int.Parse(words[2]);
                        break;
                    case "toggle" when item is Switch toggle:
                        toggle.IsToggled = !toggle.IsToggled;
                        break;
                    case "answer" when words.Length > 1:
                        nextAnswer = words[1] == "yes";
                        break;
                    case "back":
                        Back();
                        break;
                    case "resume":
                        Application.Current.SendResume();
                        break;
                    case "show":
                        Refresh(true);
                        break;
                    default:
                        Console.WriteLine("? tap N | type N text | pick N index | toggle N | answer yes|no | back | resume | show");
                        break;
                }
                return 0;
            });
        }

        static void Back()
        {
            // Where nothing handles the press at the root, Android would leave the app, but here
            // nothing happens.
            if (Shown == null || Shown.SendBackButtonPressed())
            {
                return;
            }
            var navigation = Application.Current.MainPage.Navigation;
            if (navigation.ModalStack.Count > 0)
            {
                navigation.PopModalAsync();
            }
            else if (Application.Current.MainPage is NavigationPage stack && stack.Navigation.NavigationStack.Count > 1)
            {
                stack.PopAsync();
            }
        }

        static void Alert(Page page, AlertArguments alert)
        {
            // A real tablet waits for a tap, but here the alert is answered at once. It takes
            // Accept unless an "answer no" came first, which holds for this one alert only, and a
            // one-button alert always takes its Cancel button.
            var answer = alert.Accept != null && (nextAnswer ?? true);
            nextAnswer = null;
            Console.WriteLine("alert \"" + alert.Title + "\": \"" + alert.Message + "\" [" + alert.Accept + "|" + alert.Cancel + "] -> " + (answer ? alert.Accept : alert.Cancel));
            Post(() => alert.SetResult(answer));
        }

        /// <summary>
        /// Shows the page on the screen where it changed, and prints what changed on it.
        /// </summary>
        static void Refresh(bool all)
        {
            var app = Application.Current;
            if (app?.MainPage == null)
            {
                return;
            }
            Page page = app.MainPage.Navigation.ModalStack.LastOrDefault() ?? app.MainPage;
            while (page is NavigationPage stack)
            {
                page = stack.CurrentPage;
            }
            var changed = page != Shown;
            if (changed)
            {
                Shown = page;
                for (Element shown = page; shown is Page; shown = shown.Parent)
                {
                    ((IVisualElementController)shown).IsPlatformEnabled = true;
                }
                ((IPageController)page).SendAppearing();
            }
            var now = new List<string>();
            items = new List<Element>();
            Walk(page, now);
            if (changed || all)
            {
                Console.WriteLine("== " + page.GetType().Name);
                for (int i = 0; i < now.Count; i++)
                {
                    Console.WriteLine("[" + (i + 1) + "] " + now[i]);
                }
            }
            else
            {
                for (int i = 0; i < now.Count; i++)
                {
                    if (i >= lines.Count || lines[i] != now[i])
                    {
                        Console.WriteLine("[" + (i + 1) + "] " + now[i]);
                    }
                }
            }
            lines = now;
        }

        static void Walk(Element element, List<string> found)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            string line = null;
            switch (element)
            {
                case Label label:
                    line = "label: " + label.Text;
                    break;
                case Button button:
                    line = "button: " + button.Text + (button.IsEnabled ? "" : " (disabled)");
                    break;
                case Entry entry:
                    line = "entry: " + (entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : entry.Text);
                    break;
                case Picker picker:
                    line = "picker " + picker.Title + ": " + string.Join(" | ", picker.Items) + " (picked: " + picker.SelectedItem + ")";
                    break;
                case Switch toggle:
                    line = "switch: " + (toggle.IsToggled ? "on" : "off");
                    break;
                case ActivityIndicator spinner when spinner.IsRunning:
                    line = "spinner";
                    break;
                case WebView web:
                    if (!histories.ContainsKey(web))
                    {
                        histories[web] = new List<string>();
                        web.PropertyChanged += (sender, e) =>
                        {
                            if (e.PropertyName == WebView.SourceProperty.PropertyName)
                            {
                                Load(web, (web.Source as UrlWebViewSource)?.Url, true);
                            }
                        };
                        ((IWebViewController)web).GoBackRequested += (sender, e) => GoBack(web);
                        Load(web, (web.Source as UrlWebViewSource)?.Url, true);
                    }
                    line = "web: " + histories[web].LastOrDefault();
                    break;
            }
            if (line != null)
            {
                items.Add(element);
                found.Add(line);
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Walk(child, found);
            }
        }

        /// <summary>
        /// Navigates the web view as its renderer would: Navigating now, Navigated once the page
        /// has loaded.
        /// </summary>
        static void Load(WebView web, string url, bool push)
        {
            if (url == null)
            {
                return;
            }
            var history = histories[web];
            if (push)
            {
                history.Add(url);
            }
            var controller = (IWebViewController)web;
            controller.CanGoBack = history.Count > 1;
            var source = new UrlWebViewSource { Url = url };
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
            controller.SendNavigating(navigating);
            if (!navigating.Cancel)
            {
                // No page is fetched here. Unlike a renderer, Navigated always reports Success
                // after 300 ms, whatever the address.
                Task.Delay(300).ContinueWith(_ => Post(() =>
                    controller.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, WebNavigationResult.Success))));
            }
        }

        static void GoBack(WebView web)
        {
            var history = histories[web];
            if (history.Count > 1)
            {
                history.RemoveAt(history.Count - 1);
                Load(web, history.Last(), false);
            }
        }

        class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback callback, object state)
            {
                Tablet.Post(() => callback(state));
            }

            public override void Send(SendOrPostCallback callback, object state)
            {
                Invoke(() =>
                {
                    callback(state);
                    return 0;
                });
            }
        }

        class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                // Android fills this dictionary with the Device.Styles entries, but here it stays
                // empty, so styles looked up by those keys find nothing.
                return new ResourceDictionary();
            }
        }
    }
}
