/*
 * Holds app-wide settings and builds the device description sent with requests. Api joins the
 * server address and key into one query string. Dev.Request wraps the Dev device fields, plus the
 * Session username when asked, in a dynamic object.
 */
namespace TelsaVia
{
    using System.Dynamic;
    using Xamarin.Essentials;

    class Config
    {
        public static string NAME = "DALTAVO E-Book";          // Name of APP to show to the user
        public static string VERSION = "3.41";   // Application Version
        public static string KEY = "YOUR_PHP_KEY";  // PHP Key
        public static string SERVER = "https://video-api.sample-school.example/apiv2/index/";
        public static string PORTAL = "https://www.sample-school.example/";


        /// <summary>
        /// The result is SERVER with ?key= and KEY appended, so it ends in /index/?key= followed by
        /// the key.
        /// </summary>
        public static string Api()
        {
            return SERVER + "?key=" + KEY;
        }

        public static class Dev
        {
            public static dynamic Request(bool api = false)
            {
                dynamic data = new ExpandoObject();

                // api_key takes whatever Session.username holds at call time, which is null if it
                // was never set.
                if (api)
                    data.api_key = Session.username;

                dynamic device = new ExpandoObject();
                device.id = Id;
                device.manufacture = Manufacture;
                device.os = Platform;
                device.idiom = Idiom;
                device.model = Model;
                device.type = Type;
                data.device = device;
                return data;
            }

            /// <summary>
            /// A GUID is generated on the first read when no DEV_ID is stored, then saved in
            /// Preferences so later reads and later launches return the same value.
            /// </summary>
            public static string Id
            {
                get
                {
                    var id = Preferences.Get("DEV_ID", string.Empty);

                    if(string.IsNullOrEmpty(id))
                    {
                        id = System.Guid.NewGuid().ToString();
                        Preferences.Set("DEV_ID", id);
                    }

                    return id;
                }
            }

            /// <summary>
            /// Read once from DeviceInfo when Dev is initialized, not on each access.
            /// </summary>
            public static string Manufacture = DeviceInfo.Manufacturer;
            public static string Platform = DeviceInfo.Platform.ToString();
            public static string Idiom = DeviceInfo.Idiom.ToString();
            public static string Model = DeviceInfo.Model;
            public static string Type = DeviceInfo.DeviceType.ToString();
        }
    }
}
