/*
 * Copies Config.Dev device values into static fields when DevInfo is first initialized, so the
 * first use of DevInfo also creates the stored device id if it is missing.
 */
using Xamarin.Essentials;

namespace TelsaVia
{
    public static class DevInfo
    {
        public static string id = Config.Dev.Id;
        public static string manufacture = Config.Dev.Manufacture;
        public static string os = Config.Dev.Platform;
        public static string idiom = Config.Dev.Idiom;
        public static string model = Config.Dev.Model;
        public static string type = Config.Dev.Type;
    }
}
