// Stand-in for Xamarin.Essentials Location, Placemark, Geolocation and Geocoding: no location
// service here, so they answer only from what a test or run gave them (LastKnownLocation, Places).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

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
        // The device's last known position; null (no fix) unless a test or run sets it.
        public static Location LastKnownLocation { get; set; }

        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(LastKnownLocation);
    }

    public static class Geocoding
    {
        // The places this "geocoder" knows; empty unless a test or run adds some.
        public static List<Placemark> Places { get; } = new List<Placemark>();

        // Places whose locality (and street, when it has one) the address names.
        public static Task<IEnumerable<Location>> GetLocationsAsync(string address)
        {
            bool Names(string part) => !string.IsNullOrEmpty(part) && address?.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
            IEnumerable<Location> found = Known()
                .Where(p => Names(p.Locality) && (string.IsNullOrEmpty(p.Thoroughfare) || Names(p.Thoroughfare)))
                .Select(p => p.Location).ToList();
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
            lock (Places) return Places.Where(p => p?.Location != null).ToList();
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
