/*
 * Shares page instances app-wide; home is built once, when StaticPage first loads.
 */
namespace TelsaVia
{
    using TelsaVia.Pages;
    using Xamarin.Forms;
    public static class StaticPage
    {
        public static ContentPage lostPage;
        public static TelsaVia.Pages.Home2 home = new TelsaVia.Pages.Home2();
    }
}
