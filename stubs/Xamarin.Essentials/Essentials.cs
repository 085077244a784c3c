// Stand-in for the Xamarin.Essentials device APIs on the stand-in tablet (stubs/TabletHost): the
// served package throws off-device, so only the members the app calls are here, answering from
// this machine and from the settings DEVICE_LOCATION, DEVICE_LOCATION_CACHED and DEVICE_PREFERENCES.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Key and value pairs kept in a file (the setting DEVICE_PREFERENCES, else one in the user's
    /// local data folder), so they survive a restart.
    /// </summary>
    public static class Preferences
    {
        static string FilePath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("DEVICE_PREFERENCES");
                return string.IsNullOrEmpty(path)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TelsaVia", "preferences")
                    : path;
            }
        }

        static Dictionary<string, string> Read()
        {
            if (!File.Exists(FilePath))
            {
                return new Dictionary<string, string>();
            }
            return File.ReadAllLines(FilePath)
                .Select(line => line.Split(new[] { '\t' }, 2))
                .Where(pair => pair.Length == 2)
                .ToDictionary(pair => pair[0], pair => pair[1]);
        }

        public static string Get(string key, string defaultValue)
        {
            return Read().TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static void Set(string key, string value)
        {
            var values = Read();
            values[key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            File.WriteAllLines(FilePath, values.Select(pair => pair.Key + "\t" + pair.Value));
        }
    }

    /// <summary>
    /// The stand-in tablet: an Android tablet.
    /// </summary>
    public static class DeviceInfo
    {
        public static string Manufacturer => "TabletHost";
        public static string Platform => "Android";
        public static string Idiom => "Tablet";
        public static string Model => "Stand-in tablet";
        public static string DeviceType => "Virtual";
    }

    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException(string message) : base(message)
        {
        }
    }

    public static class Geolocation
    {
        /// <summary>
        /// The cached fix: the setting DEVICE_LOCATION ("lat,long"), read at each call; null where
        /// it is unset (location off) or DEVICE_LOCATION_CACHED is "no" (nothing cached yet).
        /// </summary>
        public static Task<Location> GetLastKnownLocationAsync()
        {
            var setting = Environment.GetEnvironmentVariable("DEVICE_LOCATION");
            if (string.IsNullOrEmpty(setting) || Environment.GetEnvironmentVariable("DEVICE_LOCATION_CACHED") == "no")
            {
                return Task.FromResult<Location>(null);
            }
            return GetLocationAsync();
        }

        /// <summary>
        /// A fresh fix: the setting DEVICE_LOCATION. Where it is unset, location is off and this
        /// throws, as on a device.
        /// </summary>
        public static Task<Location> GetLocationAsync()
        {
            var setting = Environment.GetEnvironmentVariable("DEVICE_LOCATION");
            if (string.IsNullOrEmpty(setting))
            {
                return Task.FromException<Location>(new FeatureNotEnabledException("Location services are off."));
            }
            var parts = setting.Split(',');
            return Task.FromResult(new Location
            {
                Latitude = double.Parse(parts[0], CultureInfo.InvariantCulture),
                Longitude = double.Parse(parts[1], CultureInfo.InvariantCulture)
            });
        }
    }

    public static class Launcher
    {
        /// <summary>
        /// The tablet has no browser: the address it would open is printed.
        /// </summary>
        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine("Launcher opens " + uri);
            return Task.CompletedTask;
        }
    }

    public enum NetworkAccess
    {
        None,
        Internet
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess =>
            NetworkInterface.GetIsNetworkAvailable() ? NetworkAccess.Internet : NetworkAccess.None;
    }
}
