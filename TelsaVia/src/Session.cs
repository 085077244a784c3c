/*
 * Keeps login and navigation state as static properties shared across the app. The class holds no
 * instance data, and values last until they are overwritten or the process ends.
 */
namespace TelsaVia
{
    public class Session
    {
        /// <summary>
        /// Config.Dev.Request copies this into api_key when called with api true, so it should be
        /// set before such requests.
        /// </summary>
        public static string username { get; set; }
        public static string password { get; set; }
        public static string channelId { get; set; }
        public static string key { get; set; }
        public static string channelWeb { get; set; }
        public static string classId { get; set; }
        public static string language { get; set; }
        public static string loginType { get; set; }
        public static string franchise { get; set; }
        public static string currentUrl { get; set; }
        public static string latitude { get; set; }
        public static string longitude { get; set; }
        public static string country { get; set; }
        public static string platform { get; set; }
        public static string logout { get; set; }
        public static string cpr { get; set; }
        public static string pelsalor { get; set; }
        public static string training { get; set; }
        public static string imahomework { get; set; }
        public static string masterId { get; set; }
        public static string url_session_title { get; set; }
        public static string url_session_message { get; set; }
        public static string url_session_ok { get; set; }
        public static string url_session_no { get; set; }
        public static string pelsalor_label { get; set; }
        /// <summary>
        /// This is the only member with a starting value; every property above starts as null.
        /// </summary>
        public static string server = "processing.sample-school.example";
    }
}
