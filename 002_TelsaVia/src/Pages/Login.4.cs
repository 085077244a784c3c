using Xamarin.Essentials;
using Xamarin.Forms;
using System.Dynamic;
using Newtonsoft.Json;

namespace TelsaVia.Pages
{
    public partial class Login : ContentPage
    {
    }
}
