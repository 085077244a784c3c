/*
 * Drives Login's button handler through an async method builder. MoveNext calls the handler once
 * and completes the builder, and SetStateMachine passes the boxed machine on to that builder.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Dynamic;
using Newtonsoft.Json;

namespace TelsaVia.Pages
{
    public partial class Login : ContentPage
    {
        private partial struct LoginStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine
        {
            /// <summary>
            /// Runs the login button's handler, Btn_Clicked, which awaits on its own, then marks
            /// this machine finished.
            /// </summary>
            void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
            {
                state = -2;
                thisRef.Btn_Clicked(thisRef.btn, System.EventArgs.Empty);
                // The builder's task completes as soon as Btn_Clicked returns, not when any work
                // it started later finishes.
                Builder.SetResult();
            }

            [System.Diagnostics.DebuggerHidden]
            void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
            {
                Builder.SetStateMachine(stateMachine);
            }
        }
    }
}
