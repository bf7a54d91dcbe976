/*
 * Describes a card's merchant: a Guid, a nullable merchant id, several location strings, address
 * parts and a logo. Every stored property raises a change only when its value differs, and its
 * string setters compare case-insensitively. The sync flags, modification ticks, B2CId and profile
 * fields carry [JsonIgnore], so Newtonsoft JSON holds only the merchant, address and logo data.
 * Clone gives a shallow copy made without running any setter.
 */
using System;
using CardManager.Models.Base;
using Config.CardManager;
using Newtonsoft.Json;

namespace CardManager.Models
{
    public class CardMerchantInfo : BaseModel
    {
        Guid _cardMerchantInfoGuid;
        public Guid CardMerchantInfoGuid
        {
            get => _cardMerchantInfoGuid;
            set
            {
                if (_cardMerchantInfoGuid == value)
                    return;
                _cardMerchantInfoGuid = value;
                OnPropertyChanged<Guid>(nameof(CardMerchantInfoGuid));
            }
        }

        int? _merchantId;
        public int? MerchantId
        {
            get => _merchantId;
            set
            {
                // Lifted comparison: null equals null, while null versus 5 is unequal, so moving
                // from no id to an id raises a change.
                if (_merchantId == value)
                    return;
                _merchantId = value;
                OnPropertyChanged<int?>(nameof(MerchantId));
            }
        }

        bool? _usingManualLocation;
        public bool? UsingManualLocation
        {
            get => _usingManualLocation;
            set
            {
                // A bool? has three states; null to false counts as a change, false to false does
                // not.
                if (_usingManualLocation == value)
                    return;
                _usingManualLocation = value;
                OnPropertyChanged<bool?>(nameof(UsingManualLocation));
            }
        }

        string _merchantLocations;
        /// <summary>
        /// Held as one string; the setter compares the whole text, so any edit inside it other than
        /// letter case counts as a change.
        /// </summary>
        public string MerchantLocations
        {
            get => _merchantLocations;
            set
            {
                // Case-insensitive, as in every string setter here: "Main St" after "main st"
                // keeps the old text and raises nothing, so a case-only correction is lost.
                if (string.Equals(_merchantLocations, value, StringComparison.OrdinalIgnoreCase))
                    return;
                _merchantLocations = value;
                OnPropertyChanged<string>(nameof(MerchantLocations));
            }
        }

        string _merchantLocationsManual;
        public string MerchantLocationsManual
        {
            get => _merchantLocationsManual;
            set
            {
                if (string.Equals(_merchantLocationsManual, value, StringComparison.OrdinalIgnoreCase))
                    return;
                _merchantLocationsManual = value;
                OnPropertyChanged<string>(nameof(MerchantLocationsManual));
            }
        }

        string _addedLocation;
        public string AddedLocation
        {
            get => _addedLocation;
            set
            {
                if (string.Equals(_addedLocation, value, StringComparison.OrdinalIgnoreCase))
                    return;
                _addedLocation = value;
                OnPropertyChanged<string>(nameof(AddedLocation));
            }
        }

        string _lastAddedLocation;
        public string LastAddedLocation
        {
            get => _lastAddedLocation;
            set
            {
                if (string.Equals(_lastAddedLocation, value, StringComparison.OrdinalIgnoreCase))
                    return;
                _lastAddedLocation = value;
                OnPropertyChanged<string>(nameof(LastAddedLocation));
            }
        }


        string _thoroughfare;
        public string Thoroughfare
        {
            get => _thoroughfare;
            set
            {
                if (string.Equals(_thoroughfare, value, StringComparison.OrdinalIgnoreCase))
                    return;
                _thoroughfare = value;
                OnPropertyChanged<string>(nameof(Thoroughfare));
            }
        }

        string _subThoroughfare;
        public string SubThoroughfare
        {
            get => _subThoroughfare;
            set
            {
                if (string.Equals(_subThoroughfare, value, StringComparison.OrdinalIgnoreCase))
                    return;
                _subThoroughfare = value;
                OnPropertyChanged<string>(nameof(SubThoroughfare));
            }
        }

        string _city;
        public string City
        {
            get => _city;
            set
            {
                if (string.Equals(_city, value, StringComparison.OrdinalIgnoreCase))
                    return;
                _city = value;
                OnPropertyChanged<string>(nameof(City));
            }
        }

        string _postalCode;
        public string PostalCode
        {
            get => _postalCode;
            set
            {
                if (string.Equals(_postalCode, value, StringComparison.OrdinalIgnoreCase))
                    return;
                _postalCode = value;
                OnPropertyChanged<string>(nameof(PostalCode));
            }
        }

        string _country;
        public string Country
        {
            get => _country;
            set
            {
                if (string.Equals(_country, value, StringComparison.OrdinalIgnoreCase))
                    return;
                _country = value;
                OnPropertyChanged<string>(nameof(Country));
            }
        }

        string _street;
        public string Street
        {
            get => _street;
            set
            {
                if (string.Equals(_street, value, StringComparison.OrdinalIgnoreCase))
                    return;
                _street = value;
                OnPropertyChanged<string>(nameof(Street));
            }
        }

        Guid _B2CId;
        /// <summary>
        /// Skipped when Newtonsoft serializes or reads this object, like the rest of the
        /// bookkeeping below.
        /// </summary>
        [JsonIgnore]
        public Guid B2CId
        {
            get => _B2CId;
            set
            {
                if (_B2CId == value)
                    return;
                _B2CId = value;
                OnPropertyChanged<Guid>(nameof(B2CId));
            }
        }

        /// <summary>
        /// The server, Dropbox and iCloud flags are independent booleans, so one can be true while
        /// another is still false for the same change.
        /// </summary>
        bool _isSyncedWithServer;
        [JsonIgnore]
        public bool ChangesSyncedWithServer
        {
            get => _isSyncedWithServer;
            set
            {
                if (_isSyncedWithServer == value)
                    return;
                _isSyncedWithServer = value;
                OnPropertyChanged<bool>(nameof(ChangesSyncedWithServer));
            }
        }

        bool _isSyncedWithDropbox;
        [JsonIgnore]
        public bool ChangesSyncedWithDropbox
        {
            get => _isSyncedWithDropbox;
            set
            {
                if (_isSyncedWithDropbox == value)
                    return;
                _isSyncedWithDropbox = value;
                OnPropertyChanged<bool>(nameof(ChangesSyncedWithDropbox));
            }
        }

        bool _isSyncedWithiCloud;
        [JsonIgnore]
        public bool ChangesSyncedWithiCloud
        {
            get => _isSyncedWithiCloud;
            set
            {
                if (_isSyncedWithiCloud == value)
                    return;
                _isSyncedWithiCloud = value;
                OnPropertyChanged<bool>(nameof(ChangesSyncedWithiCloud));
            }
        }

        long _modifiedTicks;
        /// <summary>
        /// Kept as raw ticks in a long, so equality is exact to the tick.
        /// </summary>
        [JsonIgnore]
        public long ModifiedTicks
        {
            get => _modifiedTicks;
            set
            {
                if (_modifiedTicks == value)
                    return;
                _modifiedTicks = value;
                OnPropertyChanged<long>(nameof(ModifiedTicks));
            }
        }

        /// <summary>
        /// Whether this row is kept encrypted for a Dropbox or iCloud profile, and that profile's
        /// name (compared with DbManager.CurrentProfile).
        /// </summary>
        [JsonIgnore]
        public bool EncryptProfileDropbox { get; set; }
        /// <summary>
        /// These four are auto-properties, so unlike the rest of the class they raise no change
        /// notification when set.
        /// </summary>
        [JsonIgnore]
        public string ProfileNameDropbox { get; set; }
        [JsonIgnore]
        public bool EncryptProfileIcloud { get; set; }
        [JsonIgnore]
        public string ProfileNameIcloud { get; set; }

        /// <summary>
        /// A null field is replaced on read by Constants.NoLogoImage, which is written into the
        /// field without raising a change.
        /// </summary>
        string _logoSource;
        public string LogoSource
        {
            get
            {
                // Reading therefore alters the field, and a Clone taken after a read copies the
                // substituted value rather than null.
                if (_logoSource == null)
                    _logoSource = Constants.NoLogoImage;
                return _logoSource;
            }
            set
            {
                if (string.Equals(_logoSource, value, StringComparison.OrdinalIgnoreCase))
                    return;

                _logoSource = value;
                OnPropertyChanged<string>(nameof(LogoSource));
            }
        }

        /// <summary>
        /// MemberwiseClone copies every field, inherited ones too, without running setters; the
        /// fields shown here are value types or immutable strings, so editing the copy through its
        /// setters leaves the original's values unchanged.
        /// </summary>
        internal CardMerchantInfo Clone()
        {
            return (CardMerchantInfo)MemberwiseClone();
        }
    }
}
