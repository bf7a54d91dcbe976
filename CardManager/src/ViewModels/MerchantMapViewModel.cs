/*
 * Lets the user place a card's merchant on a map, either by tapping the map or by searching a
 * typed street and city, and saves the chosen point as the merchant's manual coordinates. SetArgs
 * copies the incoming card and merchant info in and starts PopulateMerchantInfoAsync, which
 * restores a saved point from the database or falls back to the device's cached location. Taps and
 * searches go through FindMerchantAddMerchantPositionFromPosition, which geocodes the point,
 * rewrites the address fields through SetFormatAddress and assigns Position. Setting Position
 * clears the map's pins and adds one centred on it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CardManager.Dependencies;
using CardManager.Extensions;
using CardManager.Models;
using CardManager.Services;
using Cm.Common;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;
using Placemark = Xamarin.Essentials.Placemark;
using AppResources = CardManager.Standard.Resx.AppResources;
using Position = Xamarin.Forms.Maps.Position;
using MapSpan = Xamarin.Forms.Maps.MapSpan;
using Map = Xamarin.Forms.Maps.Map;
using Xamarin.Forms.CommonCore;
using Distance = Xamarin.Forms.Maps.Distance;
using System.Net.Http;
using System.Collections.Generic;
using System.Xml.Serialization;
using Device = Xamarin.Forms.Device;
using Acr.UserDialogs;
using System.Linq.Expressions;
using System.Timers;

namespace CardManager.ViewModels
{
    public class MerchantMapViewModel : CoreViewModel
    {
        /// <summary>
        /// Where the pin sits; assigning it through the Position property also redraws the pin,
        /// which AddressPosition does not.
        /// </summary>
        private Position _position;
        private CardModel _currentCard;
        /// <summary>
        /// The coordinate the current address was resolved from: the tapped point after a reverse
        /// geocode, the placemark's location on iOS, or the saved manual location at load.
        /// </summary>
        private Position addressPositionField;
        private Location currentLocationField;
        private Map mapField;
        private MerchantMapArgs argsField;
        private ICommand executeTapMapField;
        private ICommand searchCommandField;
        private ICommand saveAddressCommandField;
        private ICommand cancelCommandField;

        public Position AddressPosition
        {
            get => this.addressPositionField;
            set
            {
                if (addressPositionField == value)
                {
                    return;
                }

                this.addressPositionField = value;
                this.OnPropertyChanged(nameof(this.AddressPosition));
            }
        }

        /// <summary>
        /// Returns null when both Merchant and LogoText are blank; otherwise the chosen name is
        /// formatted into the TapMapPrompt resource.
        /// </summary>
        public string SearchPrompt
        {
            get
            {
                string merchant = null;
                    
                if (!String.IsNullOrWhiteSpace(CurrentCard?.Merchant))
                {
                    merchant = CurrentCard.Merchant;
                }
                else if (!String.IsNullOrWhiteSpace(CurrentCard?.LogoText))
                {
                    merchant = CurrentCard.LogoText;
                    // Reading the prompt writes the logo text back as the merchant name, so
                    // SetPin, which returns early on a null Merchant, and the iOS merchant search
                    // then have a name to use.
                    CurrentCard.Merchant = CurrentCard.LogoText;
                }
                else
                {
                    return null;
                }

                return String.Format(AppResources.TapMapPrompt, merchant);
            }
        }
        /// <summary>
        /// The original is a clone taken when the stored info is loaded; SaveAddressCommand enables
        /// only when Street or City differ from it.
        /// </summary>
        private CardMerchantInfo _currentCardMerchantInfo;
        private CardMerchantInfo _originalCardMerchantInfo;

        public CardMerchantInfo CurrentCardMerchantInfo
        {
            // Lazily creates an empty instance so Street, City and SetFormatAddress can write
            // through it before any info is loaded.
            get => _currentCardMerchantInfo ?? (_currentCardMerchantInfo = new CardMerchantInfo());
            set
            {
                if (Equals(_currentCardMerchantInfo, value)) return;
                _currentCardMerchantInfo = value;
                
                // Street and City read through this object, so their bindings must be refreshed
                // when the whole object is swapped.
                this.OnPropertyChanged(nameof(this.Street));
                this.OnPropertyChanged(nameof(this.City));
                this.OnPropertyChanged(nameof(this.CurrentCardMerchantInfo));
            }
        }
        
        
        public CardMerchantInfo OriginalCardMerchantInfo
        {
            get => _originalCardMerchantInfo ?? (_originalCardMerchantInfo = new CardMerchantInfo());
            set
            {
                if (Equals(_originalCardMerchantInfo, value)) return;
                _originalCardMerchantInfo = value;
                this.OnPropertyChanged(nameof(this.OriginalCardMerchantInfo));
            }
        }

        public CardModel CurrentCard
        {
            get => _currentCard ?? (_currentCard = new CardModel());
            set
            {
                if (Equals(_currentCard, value)) return;
                _currentCard = value;

                this.OnPropertyChanged(nameof(this.CurrentCard));
                // SearchPrompt is derived from the card's Merchant and LogoText, so it changes
                // with the card.
                this.OnPropertyChanged(nameof(this.SearchPrompt));
            }
        }
       

        /// <summary>
        /// The device's cached location, fetched on demand and reused as the fallback centre
        /// whenever a lookup finds nothing.
        /// </summary>
        public Location CurrentLocation
        {
            get => this.currentLocationField;
            set
            {
                if (Equals(this.currentLocationField, value))
                {
                    return;
                }

                this.currentLocationField = value;
                this.OnPropertyChanged(nameof(this.CurrentLocation));
            }
        }

        /// <summary>
        /// Queued to the main thread and not awaited by callers; with no cached location it leaves
        /// the map unchanged.
        /// </summary>
        private void SetDefaultLocation()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // Get cached location, or if there is no last known location, it will return null
                    CurrentLocation = await Geolocation.GetLastKnownLocationAsync();
                }
                catch (Exception)
                {
                    // Unable to get location
                    System.Console.WriteLine("Location service not able to get location");
                }

                if (CurrentLocation == null) return;
                Position position = new Position(CurrentLocation.Latitude, CurrentLocation.Longitude);

                // Treats the device position like a map tap, so the address fields and pin come
                // from the lookup around it.
                await FindMerchantAddMerchantPositionFromPosition(position);
            });
        }

        public string Street
        {
            // Street and City are stored on CurrentCardMerchantInfo rather than in fields of their
            // own; the ordinal comparison skips notifications when the text is unchanged.
            get => this.CurrentCardMerchantInfo.Street;
            set
            {
                if (string.Equals(this.Street, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.CurrentCardMerchantInfo.Street = value;
                this.OnPropertyChanged(nameof(this.Street));
            }
        }

        public string City
        {
            get => this.CurrentCardMerchantInfo.City;
            set
            {
                if (string.Equals(this.City, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.CurrentCardMerchantInfo.City = value;
                this.OnPropertyChanged(nameof(this.City));
            }
        }

        public Position Position
        {
            get => this._position;
            set
            {
                if (this._position == value)
                {
                    return;
                }

                this._position = value;
                this.OnPropertyChanged(nameof(this.Position));

                // The (0,0) default means no location: it is stored and notified but leaves the
                // existing pins and map region as they are.
                if (this._position != default)
                {
                    // Centers the map around the pin at the new position.
                    Map?.Pins?.Clear();
                    this.SetPin(this._position);
                }
            }
        }

        /// <summary>
        /// Set only in the constructor, so the view binds to the same instance that SetPin moves
        /// and adds pins to.
        /// </summary>
        public Map Map
        {
            get => this.mapField;
            private set
            {
                if (Equals(this.mapField, value))
                {
                    return;
                }

                this.mapField = value;
                this.OnPropertyChanged(nameof(this.Map));
            }
        }

        public MerchantMapArgs Args
        {
            get => this.argsField;
            set
            {
                if (Equals(this.argsField, value))
                {
                    return;
                }

                this.argsField = value;
                this.OnPropertyChanged(nameof(this.Args));
            }
        }

        public ICommand ExecuteTapMap
        {
            get => this.executeTapMapField;
            set
            {
                if (Equals(this.executeTapMapField, value))
                {
                    return;
                }

                this.executeTapMapField = value;
                this.OnPropertyChanged(nameof(this.ExecuteTapMap));
            }
        }

        public ICommand SearchByAddressCommand
        {
            get => this.searchCommandField;
            set
            {
                if (Equals(this.searchCommandField, value))
                {
                    return;
                }

                this.searchCommandField = value;
                this.OnPropertyChanged(nameof(this.SearchByAddressCommand));
            }
        }

        public ICommand SaveAddressCommand
        {
            get => this.saveAddressCommandField;
            set
            {
                if (Equals(this.saveAddressCommandField, value))
                {
                    return;
                }

                this.saveAddressCommandField = value;
                this.OnPropertyChanged(nameof(this.SaveAddressCommand));
            }
        }

        public ICommand CancelCommand
        {
            get => this.cancelCommandField;
            set
            {
                if (Equals(this.cancelCommandField, value))
                {
                    return;
                }

                this.cancelCommandField = value;
                this.OnPropertyChanged(nameof(this.CancelCommand));
            }
        }

        /// <summary>
        /// Creates the map and the four commands; the search and save commands receive this view
        /// model along with can-execute checks built from City, Street and the loaded snapshot.
        /// Save stays disabled until both fields are filled and one differs from the snapshot, e.g.
        /// a loaded City "Oslo" retyped as "Oslo" keeps it disabled.
        /// </summary>
        public MerchantMapViewModel()
        {
            this.Map = new Map();

            // The map tap passes its Position as the command parameter; the unboxing cast throws
            // if anything else, or null, is passed.
            this.ExecuteTapMap = new CoreCommand(async position =>
            {
                // Response from the Map taps. 
                // Obtain the pin for the map.
                await FindMerchantAddMerchantPositionFromPosition((Position)position);
            });

            this.SearchByAddressCommand = new CoreCommand(
                async o =>
            {
                // Street goes in as the whole thoroughfare with no subthoroughfare, so the typed
                // text is kept as entered; the merchant name is added to the query because the
                // thoroughfare is non-empty.
                var position = await this.GetPosition(
                    Street, 
                    null,
                                                              City,
                                                              CurrentCardMerchantInfo.Country,
                    CurrentCardMerchantInfo.PostalCode,
                    CurrentCard?.Merchant);


                // No match still falls through: the default position makes the lookup below
                // recentre on the device's location.
                if (position == default)
                {
                    UserDialogs.Instance.Toast(AppResources.UnableToFindLocation, TimeSpan.FromSeconds(2));
                }

                await FindMerchantAddMerchantPositionFromPosition(position);
            },
            () => !string.IsNullOrEmpty(City),
            this);

            this.SaveAddressCommand = new CoreCommand(
                async o =>
            {
                // The address is geocoded again from the current fields, so the saved point is the
                // one the typed address resolves to.
                var position = await  this.GetPosition(
                    Street, 
                    null,
                    City,                                                                                        
                    CurrentCardMerchantInfo.Country,
                    CurrentCardMerchantInfo.PostalCode,
                    CurrentCard.Merchant);

                if (position == default)
                {

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        UserDialogs.Instance.Alert(AppResources.UnableToSaveLocation + " " + AppResources.TryAgainLater,
                            AppResources.UnableToContinueTitle);
                        
                        return;
                    
                    });

                    return;
                }

                // Stored as a one-element list, the shape PopulateMerchantInfoAsync reads back by
                // taking the first entry.
                var locationlist = new List<LocationModel>
                {
                    new LocationModel
                    {
                        Latitude = position.Latitude,
                        Longitude = position.Longitude
                    }
                };

                // _currentCardMerchantInfo is non-null here because building the GetPosition
                // arguments read CurrentCardMerchantInfo, whose getter creates it.
                _currentCardMerchantInfo.MerchantLocationsManual = Helpers.SerializeToJson(locationlist, true);
                
                // The page is popped before the service save finishes; a failure is reported
                // afterwards by alert.
                AppExtensions.PopPage();
                
                // The service save runs only when TryGetExistingFavoriteAsync finds this guid; the
                // AddEditCardPage hand-back below runs either way, unless a failed save returned
                // first.
                if (await Db.TryGetExistingFavoriteAsync(_currentCardMerchantInfo.CardMerchantInfoGuid))
                {

                    var response = await MerchantServices.Instance.SaveCardMerchantInfo(CurrentCardMerchantInfo);

                    if (!response.Success)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            UserDialogs.Instance.Alert(AppResources.UnableToSaveLocation + " " + AppResources.TryAgainLater,
                                AppResources.UnableToContinueTitle);
                        
                            return;
                        
                        });
                    
                        return;
                    }
                    
                    if (CurrentCard == null) return;


                    // The display page receives the guid from the service response, which may be
                    // null, together with the card.
                    if (Args.Source == SourceEnum.DisplayCardPage)
                    {
                        var context = CoreDependencyService.GetViewModel<DisplayCardViewModel>(false);
                    
                        context?.OnPopAction(response.Response?.CardMerchantInfoGuid, this.CurrentCard);
                    }
                }

                if (Args.Source == SourceEnum.AddEditCardPage)
                {
                    var context = CoreDependencyService.GetViewModel<AddEditCardViewModel>(false);
                    context?.OnPopAction(_currentCardMerchantInfo);
                }
            },
            () => !string.IsNullOrEmpty(City) && !string.IsNullOrEmpty(Street) && (City != OriginalCardMerchantInfo.City || Street != OriginalCardMerchantInfo.Street ),
            this);

            // Pops the page without geocoding or saving anything.
            this.CancelCommand = new CoreCommand(o =>
            {
                AppExtensions.PopPage();
            });
        }

        /// <summary>
        /// Resolves a tapped or derived point to an address and a pin. A default (0,0) point just
        /// recentres on the device location. On iOS, IMapFunctions searches for the card's merchant
        /// near the point and its placemark supplies both address and pin; elsewhere the point is
        /// reverse geocoded to an address, and that address, prefixed with the merchant name when a
        /// street was found, is forward geocoded to place the pin. Both paths rewrite the address
        /// fields through SetFormatAddress.
        /// </summary>
        private async Task FindMerchantAddMerchantPositionFromPosition(Position position)
        {
            Position? pinLocation;
            string locationString;

            // Get Location if is null.
            if (CurrentLocation == null)
            {
                // The device location is fetched here too because the fallbacks below recentre on
                // it; if it stays null those fallbacks do nothing.
                try
                {
                    // Get cached location, or if there is no last known location, it will return null
                    CurrentLocation = await Geolocation.GetLastKnownLocationAsync();
                }
                catch (Exception)
                {
                    // Unable to get location
                    System.Console.WriteLine("Location service not able to get location");
                }
            }


            // If position is zero, set to default position. Cancel the current task.
            if (position == default)
            {
                if (CurrentLocation != null && CurrentLocation != null)
                {
                    Position = new Position(CurrentLocation.Latitude, CurrentLocation.Longitude);
                }

                return;
            }



            // Set the position if they are not null.
            if (Xamarin.Forms.Device.RuntimePlatform == Device.iOS)
            {
                var imap = DependencyService.Get<IMapFunctions>();
                var placemark = await imap?.SearchByMerchantLocation(CurrentCard?.Merchant, position.Latitude, position.Longitude);

                // No merchant found near the point: recentre on the device instead of pinning the
                // tap.
                if (placemark == null)
                {
                    if (CurrentLocation != null)
                    {
                        Position = new Position(CurrentLocation.Latitude, CurrentLocation.Longitude);
                    }
                    
                    return;
                }

                locationString = SetFormatAddress(
                    CurrentCard.Merchant,
                    placemark.Thoroughfare,
                    placemark.SubThoroughfare,                                                  
                    placemark.Locality, 
                    placemark.CountryName,
                    placemark.PostalCode);
                pinLocation = new Position(placemark.Location.Latitude, placemark.Location.Longitude);
                if (pinLocation != null)
                    this.AddressPosition = pinLocation.Value;

            }
            else
            {
                locationString = await SetAddress(position);
                
                // An empty result means the reverse geocode failed or found nothing; the method
                // then ends with no pin and no toast of its own.
                if (String.IsNullOrEmpty(locationString)) return;
                // The pin goes where the formatted address geocodes to, which can differ from the
                // tapped point.
                pinLocation = await GetPositionFromQuery(locationString);
            }

            if (pinLocation != null)
            {
                this.Position = pinLocation.Value;
            }
            else
            {
                // Reached when forward geocoding the formatted address found nothing.
                UserDialogs.Instance.Toast(String.Format(AppResources.UnableToFind, CurrentCard.Merchant), TimeSpan.FromSeconds(2));
            }
        }

        /// <summary>
        /// Reverse geocodes p, keeps the first placemark, records p as AddressPosition and returns
        /// the formatted query; returns null after a toast on an exception, or silently when no
        /// placemark comes back.
        /// </summary>
        private async Task<string> SetAddress(Position p)
        {
            Placemark placemark;

            IEnumerable<Placemark> placemarks;

            try
            {
                placemarks = await Geocoding.GetPlacemarksAsync(p.Latitude, p.Longitude);
            }
            catch (Exception)
            {
                UserDialogs.Instance.Toast(AppResources.UnableToFindLocation, TimeSpan.FromSeconds(2));
                return null;
            }

            placemark = placemarks.FirstOrDefault();
            if (placemark == null)
                return null;

            AddressPosition = p;

            return SetFormatAddress(
                CurrentCard.Merchant,
                placemark.Thoroughfare,
                placemark.SubThoroughfare,                
                placemark.Locality,
                placemark.CountryName,
                placemark.PostalCode);
        }

        /// <summary>
        /// Returns default(Position), i.e. (0,0), when city is empty, the formatted string is empty
        /// or geocoding finds nothing; callers test for that value. An empty country becomes
        /// "United States" before formatting, and SetFormatAddress writes that value into the
        /// merchant info.
        /// </summary>
        private async Task<Position> GetPosition(string thoroughfare, string subthoroughfare, string city, string country, string postalCode, string merchant = null)
        {
            string locationString;

            if (string.IsNullOrEmpty(country))
            {
                country = "United States";
            }

            if (string.IsNullOrEmpty(city))
                return default;

            locationString = SetFormatAddress(merchant, thoroughfare, subthoroughfare, city, country, postalCode);

            if (string.IsNullOrEmpty(locationString))
                return default;

            return await GetPositionFromQuery(locationString) ?? default;
        }

        /// <summary>
        /// Besides building the geocoding query, writes every part into CurrentCardMerchantInfo and
        /// into Street and City, so calling it changes the bound address. Example: merchant "Cafe",
        /// thoroughfare "Main St", subthoroughfare "12", city "Springfield", country "United
        /// States" gives Street "12 Main St" and returns "Cafe,12 Main St,Springfield,United
        /// States".
        /// </summary>
        private string SetFormatAddress(string merchant, string thoroughfare, string subthoroughfare, string city, string country, string postalCode)
        {
            CurrentCardMerchantInfo.Thoroughfare = thoroughfare;
            CurrentCardMerchantInfo.SubThoroughfare = subthoroughfare;
            City = city;
            CurrentCardMerchantInfo.PostalCode = postalCode;
            CurrentCardMerchantInfo.Country = country;

            Street = subthoroughfare + " " + thoroughfare;
 
            
            // Listed countries put the number after the street name, e.g. "GERMANY" gives "Main St
            // 12" and "SPAIN" gives "12, Main St"; any other country keeps "12 Main St". Only
            // these exact upper-cased names match.
            if (CurrentCardMerchantInfo.Country != null)
                switch (CurrentCardMerchantInfo.Country.ToUpper())
                {
                    case "BELGIUM":
                    case "CZECHREPUBLIC":
                    case "DENMARK":
                    case "FINLAND":
                    case "GERMANY":
                    case "LATVIA":
                    case "NETHERLANDS":
                    case "NORWAY":
                    case "POLAND":
                    case "PORTUGAL":
                    case "SWEDEN":
                        Street = thoroughfare + " " + subthoroughfare;
                        break;
                    case "SPAIN":
                        Street = subthoroughfare + ", " + thoroughfare;
                        break;
                };

            // With no subthoroughfare the street is just the thoroughfare, replacing the " Main
            // St" built above with "Main St".
            if (String.IsNullOrEmpty(subthoroughfare))
            {
                Street = thoroughfare;
            }
            
            // The merchant name is included only when a street name exists, and empty parts are
            // dropped before joining, so a null thoroughfare with city "Springfield" and country
            // "United States" yields "Springfield,United States".
            var address = new[]
            {
                string.IsNullOrEmpty(thoroughfare) ? null : merchant,
                Street,
                city,
                country
            };

            return string.Join(",", address.Where(s => !string.IsNullOrEmpty(s)));
        }

        /// <summary>
        /// Forward geocodes and returns the first match; no match gives null, and any exception is
        /// swallowed into null as well.
        /// </summary>
        private async Task<Position?> GetPositionFromQuery(string locationString)
        {
            try
            {
                var locations = await Geocoding.GetLocationsAsync(locationString);

                System.Console.WriteLine(locationString);

                if (locations == null || locations.Any() != true)
                {
                    return null;
                }

                var location = locations.FirstOrDefault();

                if (location != null)
                {
                    return new Position(location.Latitude, location.Longitude);
                }
            }
            catch (Exception)
            {
                // Unable to get location
            }

            return null;
        }

        /// <summary>
        /// Needs a merchant name for the pin label; without one it adds no pin, though the Position
        /// setter has already cleared the old ones. The map move and the pin add run on the main
        /// thread, zooming to a 0.1 mile radius around the point.
        /// </summary>
        private void SetPin(Position position)
        {
            Console.WriteLine("Start pin set");
           if (CurrentCardMerchantInfo == null || CurrentCard.Merchant == null)
           {
               Console.WriteLine("Pin set card merchant info null");
               return;
           }

            var pin = new Pin()
            {
                Label = CurrentCard.Merchant,
                Address = Street + ", " + City + ", " + CurrentCardMerchantInfo.Country,
                Type = PinType.Place,
                Position = position,
            };


            Device.BeginInvokeOnMainThread(() =>
            {
                Map.MoveToRegion(MapSpan.FromCenterAndRadius(new Xamarin.Forms.Maps.Position(position.Latitude, position.Longitude), Xamarin.Forms.Maps.Distance.FromMiles(0.1) ));
                Map.Pins?.Add(pin);
            });
            Console.WriteLine("Pin set");
        }

        /// <summary>
        /// Loads the card's stored merchant info and snapshots it for the Save check. It then
        /// restores a saved manual pin or falls back to the device's location.
        /// </summary>
        private async Task PopulateMerchantInfoAsync() 
        {
            
                Guid? guid = CurrentCard.CardMerchantInfoGuid;

                // A card without a guid first gets merchant info from SetCardMerchantInfo; if that
                // still yields no guid, the map falls back to the device location.
                if (guid == null || guid == default)
                {
                    var cardMerchantInfo = await SetCardMerchantInfo(CurrentCard);
                    guid = cardMerchantInfo.CardMerchantInfoGuid;

                    if (guid == null)
                    {
                        SetDefaultLocation();
                        return;
                    }
                }

                if (guid != null)
                {
                    //Set Card Merchant Info
                    var merchantInfos = await CardManager.Database.DbManager.Instance.GetCardsMerchantInfoByQueryAsync(
                        x => x.CardMerchantInfoGuid == guid);
                    
                    // The first stored row becomes the editable info and its clone becomes the
                    // snapshot the Save check compares against.
                    CurrentCardMerchantInfo = merchantInfos?.FirstOrDefault();
                    OriginalCardMerchantInfo = CurrentCardMerchantInfo.Clone();
                    
                    //Set value to star with saved location.
                    if (!String.IsNullOrWhiteSpace(CurrentCardMerchantInfo.MerchantLocationsManual))
                    {
                        var savedLocations = Helpers.DeserializeToObject<List<LocationModel>>(
                            CurrentCardMerchantInfo.MerchantLocationsManual);

                        // A null or empty deserialized list leaves the map unpositioned; no device
                        // fallback happens on this path.
                        if (savedLocations == null || savedLocations.Any() != true) return;

                        var savedLocation = savedLocations.First();

                        // Setting Position places the pin; AddressPosition is aligned so both
                        // start at the saved point.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Position = new Position(savedLocation.Latitude, savedLocation.Longitude);
                            AddressPosition = Position;
                            Console.WriteLine("Initial position set");
                        });
                    }
                    else
                    {
                        SetDefaultLocation();
                    }

                }
                else
                {
                    SetDefaultLocation();
                }
                
        }

        /// <summary>
        /// Resets the card, then passes the view model's existing card and merchant info to CopyAll
        /// instead of replacing them, which is why the notifications for SearchPrompt, Street and
        /// City are raised by hand.
        /// </summary>
        public override void SetArgs(DefaultArgs args)
        {
            this.Args = args as MerchantMapArgs;

            CurrentCard.ResetDefaultValues();
            
            base.SetArgs(args);

            if (Args.CurrentCard != null)
            {
                Args.CurrentCard?.CopyAll(CurrentCard);
                this.OnPropertyChanged(nameof(SearchPrompt));
            }
            
            if (Args.CurrentCardMerchantInfo != null)
            {
                Args.CurrentCardMerchantInfo?.CopyAll(CurrentCardMerchantInfo);
                this.OnPropertyChanged(nameof(this.Street));
                this.OnPropertyChanged(nameof(this.City));
            }
            
            
            // Started without awaiting, so SetArgs returns before the database load and map
            // positioning finish.
            PopulateMerchantInfoAsync();
        }

        public override void OnViewMessageReceived(string key, object obj)
        {
            
        }
    }
}
