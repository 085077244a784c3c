/*
 * Runs the login page's background work. A button click on a tablet shows a busy indicator and
 * then starts an async login state machine on the main thread, while other devices only get an
 * alert. A second state machine loops once per second, advancing the shared static countryTicks
 * and writing the formatted time into myTime. LinkOpener opens fixed web pages through the
 * platform launcher. The controls indicator, btn and myTime are changed only inside
 * BeginInvokeOnMainThread callbacks, because the surrounding work runs on thread-pool threads.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Permissions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace TelsaVia.Pages
{
    public partial class Login : ContentPage
    {
        void OnButton_Clicked(object sender, EventArgs e)
        {

            // Only tablets go on to ShowBusy and StartLogin; every other idiom stops at the alert.
            if (Device.Idiom == TargetIdiom.Tablet)
            {

                // Task.Run unwraps the async lambda, so the continuation fires only after
                // ShowBusy's task ends. A plain ContinueWith runs whether that task succeeded or
                // faulted, so login starts either way.
                Task.Run(async () =>
                {
                    await ShowBusy();

                }).ContinueWith(async (b) =>
                {
                    await StartLogin();

                });

            }
            else
            {

                DisplayAlert("Device Not Support", "Sorry, you may use this app only on tablet.", "Ok");

            }
        }

        class LanguageList
        {

            public string LangCode { get; set; }
            public string LangName { get; set; }

        }

        async Task ShowBusy()
        {
            // The returned task completes once the UI change has been posted to the main thread,
            // not once it has been applied.
            await Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {

                    indicator.IsVisible = true;
                    indicator.IsRunning = true;
                    // Hiding btn while the indicator runs keeps the login from being started again
                    // from the button.
                    btn.IsVisible = false;
                });
            });
        }



        async Task StartLogin()
        {
            await Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {

                    // State -1 means not yet suspended. Builder must be set before Start, because
                    // MoveNext uses it to register continuations; Start then runs MoveNext
                    // synchronously here on the main thread up to its first incomplete await.
                    LoginStateMachine stateMachine = default(LoginStateMachine);
                    stateMachine.Builder = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
                    stateMachine.thisRef = this;
                    stateMachine.state = -1;
                    stateMachine.Builder.Start(ref stateMachine);
                });

            });

        }

        [System.Serializable]
        private sealed class LinkOpener
        {
            public static readonly LinkOpener Instance = new LinkOpener();

            public static Action ForgotPasswordHandler;

            public static Action RegistrationHandler;

            public static Action TrademarksHandler;

            public static Action PrivacyPolicyHandler;

            public static Action TermsHandler;

            internal void OpenForgotPassword()
            {

                // Launcher.OpenAsync hands the fixed URI to the platform, which normally opens it
                // in another app such as the browser. The returned task is not awaited, so the
                // call returns at once.
                Xamarin.Essentials.Launcher.OpenAsync(new Uri("https://admin.school.example/E-Book/forgotPassword.php"));

            }

            internal void OpenRegistration()
            {

                Xamarin.Essentials.Launcher.OpenAsync(new Uri("https://admin.school.example/E-Book/Registration/Registration2.php"));

            }

            internal void OpenTrademarks()
            {

                Xamarin.Essentials.Launcher.OpenAsync(new Uri("https://www.school.example/page/53/0/abacus-mental-arithmetic-trademarks"));

            }

            internal void OpenPrivacyPolicy()
            {

                Xamarin.Essentials.Launcher.OpenAsync(new Uri("https://www.school.example/page/34/0/abacus-mental-arithmetic-privacy-policy"));

            }

            internal void OpenTerms()
            {

                Xamarin.Essentials.Launcher.OpenAsync(new Uri("https://www.school.example/page/35/0/abacus-mental-arithmetic-terms-conditions"));

            }

        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        private struct ClockTickStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine
        {
            /// <summary>
            /// -1 means running, 0 means suspended on the delay, and -2 means ended by an
            /// exception.
            /// </summary>
            public int state;

            public System.Runtime.CompilerServices.AsyncVoidMethodBuilder builder;

            public Login thisRef;

            private System.Runtime.CompilerServices.TaskAwaiter awaiter;

            void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
            {

                int num = state;
                Login login = thisRef;
                try
                {

                    System.Runtime.CompilerServices.TaskAwaiter tickAwaiter;

                    // State 0 means MoveNext was resumed after a delay. The stored awaiter is
                    // cleared, and GetResult rethrows if the tick task faulted.
                    if (num == 0)
                    {

                        tickAwaiter = awaiter;
                        awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);

                        num = -1;
                        state = -1;

                        tickAwaiter.GetResult();

                    }

                    // There is no normal exit, so the loop ticks until an exception ends it.
                    while (true)
                    {

                        // The awaiter tracks the ContinueWith task, so the next pass begins only
                        // after the UI update has been posted, roughly one second later.
                        tickAwaiter = System.Threading.Tasks.Task.Delay(1000).ContinueWith(delegate (System.Threading.Tasks.Task task)
                        {

                            Device.BeginInvokeOnMainThread(delegate ()
                            {

                                // countryTicks counts in DateTime ticks, so adding a second's
                                // ticks advances the shown time by exactly one second each pass,
                                // e.g. 12:00:00 becomes 12:00:01. The clock is advanced by
                                // counting, not read from the system clock, so a delayed tick
                                // makes it run slow.
                                Login.countryTicks += TimeSpan.TicksPerSecond;
                                DateTime dateTime = new DateTime(Login.countryTicks);

                                // HH is a 24-hour value while tt adds the AM/PM marker, so
                                // 14:05:09 on a Monday shows as "Monday 14:05:09 PM".
                                login.myTime.Text = dateTime.ToString("dddd HH:mm:ss tt");

                            });

                        }).GetAwaiter();

                        // When the tick is still pending, the state and awaiter are saved before
                        // the builder is asked to call MoveNext on completion. The builder boxes
                        // this struct when it first suspends, so these fields must be written
                        // first.
                        if (!tickAwaiter.IsCompleted)
                        {

                            num = 0;
                            state = 0;

                            awaiter = tickAwaiter;

                            builder.AwaitUnsafeOnCompleted<System.Runtime.CompilerServices.TaskAwaiter, Login.ClockTickStateMachine>(ref tickAwaiter, ref this);

                            return;

                        }

                        tickAwaiter.GetResult();

                    }

                }
                catch (System.Exception exception)
                {

                    // With state -2 set, AsyncVoidMethodBuilder.SetException rethrows the
                    // exception on the captured synchronization context, or on the thread pool
                    // when there is none.
                    state = -2;

                    builder.SetException(exception);

                }

            }

            [System.Diagnostics.DebuggerHidden]
            void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
            {

                // This passes the boxed copy to the builder, so later resumptions run on that same
                // instance.
                builder.SetStateMachine(stateMachine);

            }
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        private partial struct LoginStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine
        {
            public int state;

            public System.Runtime.CompilerServices.AsyncVoidMethodBuilder Builder;

            public Login thisRef;

            private System.Runtime.CompilerServices.TaskAwaiter awaiter;

            private object awaiterHolder;

            private int pendingIndex;

            /// <summary>
            /// This holds the pending awaiter for a Task of Xamarin.Essentials Location across a
            /// suspension, the same way awaiter does for plain tasks.
            /// </summary>
            private System.Runtime.CompilerServices.TaskAwaiter<Xamarin.Essentials.Location> locationAwaiter;

            private object locationHolder;
        }
    }
}
