// Stand-in for Xamarin.Essentials Location, Placemark, Geolocation and Geocoding: no location
// service here. The device's position is what a test set (LastKnownLocation), else a run's
// CARDMANAGER_LOCATION=lat,lon, else none. The geocoder's server can't be had, so it answers from
// the made-up addresses in addresses.json (shipped beside this file, embedded) and the places a
// test put in Places (those first).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public class Location
    {
        public Location() { }
        public Location(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class Placemark
    {
        public Location Location { get; set; }
        public string Thoroughfare { get; set; }
        public string SubThoroughfare { get; set; }
        public string Locality { get; set; }
        public string CountryName { get; set; }
        public string PostalCode { get; set; }
    }

    public static class Geolocation
    {
        // The device's last known position; null (no fix) unless a test sets it or a run gives
        // CARDMANAGER_LOCATION=lat,lon (read at each call).
        public static Location LastKnownLocation { get; set; }

        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(LastKnownLocation ?? FromSetting());

        static Location FromSetting()
        {
            var parts = Environment.GetEnvironmentVariable("CARDMANAGER_LOCATION")?.Split(',');
            if (parts?.Length == 2
                && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon))
                return new Location(lat, lon);
            return null;
        }
    }

    public static class Geocoding
    {
        // Places a test adds to what this "geocoder" knows.
        public static List<Placemark> Places { get; } = new List<Placemark>();

        // What the geocoder knows: the addresses of addresses.json.
        static readonly Lazy<List<Placemark>> Addresses = new Lazy<List<Placemark>>(() =>
        {
            using (var reader = new StreamReader(typeof(Geocoding).Assembly.GetManifestResourceStream("Xamarin.Essentials.addresses.json")))
                return JsonConvert.DeserializeObject<List<Placemark>>(reader.ReadToEnd());
        });

        // Places whose locality (and street, when it has one) the address names; those with a
        // street first, as a geocoder answers the closest match first.
        public static Task<IEnumerable<Location>> GetLocationsAsync(string address)
        {
            bool Names(string part) => !string.IsNullOrEmpty(part) && address?.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
            IEnumerable<Location> found = Known()
                .Where(p => Names(p.Locality) && (string.IsNullOrEmpty(p.Thoroughfare) || Names(p.Thoroughfare)))
                .OrderBy(p => string.IsNullOrEmpty(p.Thoroughfare)).Select(p => p.Location).ToList();
            return Task.FromResult(found);
        }

        // Places within 1 km of the point, nearest first.
        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude)
        {
            IEnumerable<Placemark> found = Known()
                .Select(p => (p, d: Km(latitude, longitude, p.Location.Latitude, p.Location.Longitude)))
                .Where(x => x.d <= 1).OrderBy(x => x.d).Select(x => x.p).ToList();
            return Task.FromResult(found);
        }

        static List<Placemark> Known()
        {
            lock (Places) return Places.Concat(Addresses.Value).Where(p => p?.Location != null).ToList();
        }

        static double Km(double lat1, double lon1, double lat2, double lon2)
        {
            double Rad(double d) => d * Math.PI / 180;
            var a = Math.Pow(Math.Sin(Rad(lat2 - lat1) / 2), 2)
                + Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Pow(Math.Sin(Rad(lon2 - lon1) / 2), 2);
            return 6371 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
    }
}
