/*
 * Opens the device's map app at a merchant's location through Xamarin.Essentials Map.OpenAsync,
 * without starting navigation. One overload passes only the merchant text as the street. The other
 * builds a full placemark from coordinates and address parts. The service is shared through a
 * single, lazily created instance.
 */
using CardManager.Models;
using Cm.Common;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Map = Xamarin.Essentials.Map;

namespace CardManager.Services
{
    public class MapService
    {
        #region SingleTone Implementation
        private static readonly Lazy<MapService> instance = new Lazy<MapService>(() => { return new MapService(); });

        public static MapService Instance
        {
            get { return instance.Value; }
        }

        #endregion

        public async Task OpenInMap(string merchant)
        {
            // A blank or whitespace-only merchant returns at once and does not open the map.
            if (string.IsNullOrWhiteSpace(merchant))
            {
                return;
            }

            var placemark = new Placemark
            {
                Thoroughfare = merchant
            };

            MapLaunchOptions options = new MapLaunchOptions { NavigationMode = NavigationMode.None };

            await Map.OpenAsync(placemark, options);
        }

        public async Task OpenInMap(Position addressPosition, string merchant, string street, string subthoroughfare, string city, string country, string postalCode)
        {
            // On Android the merchant name is put in front of the street: merchant "Cafe" and
            // street "Main St" become "Cafe, Main St". Other platforms get the street alone, and
            // the merchant name goes into the launch options' Name instead.
            var placemark = new Placemark
            {
                Location = new Location(addressPosition.Latitude, addressPosition.Longitude),
                Thoroughfare = Device.RuntimePlatform == Device.Android ? $"{merchant}, {street}" : street,
                SubThoroughfare = subthoroughfare,
                Locality = city,
                CountryName = country,
                PostalCode = postalCode
            };

            MapLaunchOptions options = new MapLaunchOptions { NavigationMode = NavigationMode.None, Name = merchant };

            await Map.OpenAsync(placemark, options);
        }
    }
}
