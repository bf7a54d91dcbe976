/*
 * Describes one card category: its Guid, server id, sort order, name, icon and two colours, with
 * the same JSON-ignored sync bookkeeping as the merchant model. Setters raise changes only on a
 * real difference; the name alone compares case-sensitively and also re-announces HasError, which
 * flags names over 15 characters. GetChangedProperties compares this object with another by
 * reflection, for example a copy taken with CloneCardType before editing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using CardManager.Models.Base;
using Newtonsoft.Json;

namespace CardManager.Models
{
    public class CardTypeModel : BaseModel
    {
        Guid _cardTypeGuid;
        public Guid CardTypeGuid
        {
            get => _cardTypeGuid;
            set
            {
                if (_cardTypeGuid == value)
                    return;
                _cardTypeGuid = value;
                OnPropertyChanged<Guid>(nameof(CardTypeGuid));
            }
        }

        /// <summary>
        /// A server-side id kept apart from CardTypeGuid; 0 until assigned.
        /// </summary>
        int _cardTypeIdServer;
        public int CardTypeIdServer
        {
            get => _cardTypeIdServer;
            set
            {
                if (_cardTypeIdServer == value)
                    return;
                _cardTypeIdServer = value;
                OnPropertyChanged<int>(nameof(CardTypeIdServer));
            }
        }

        /// <summary>
        /// Plain int with no range check; negative or duplicate orders are accepted as given.
        /// </summary>
        int _order;
        public int Order
        {
            get => _order;
            set
            {
                if (_order == value)
                    return;
                _order = value;
                OnPropertyChanged<int>(nameof(Order));
            }
        }

        /// <summary>
        /// Private, so Newtonsoft skips it by default, and GetChangedProperties, which reads only
        /// public properties, never reports it.
        /// </summary>
        bool _isDisplayedOnTabs;
        bool IsDisplayedOnTabs
        {
            get => _isDisplayedOnTabs;
            set
            {
                if (_isDisplayedOnTabs == value)
                    return;

                _isDisplayedOnTabs = value;
                OnPropertyChanged<bool>(nameof(IsDisplayedOnTabs));
            }
        }

        string _cardTypeName;
        public string CardTypeName
        {
            get => _cardTypeName;
            set
            {
                // Case-sensitive, so renaming "gym" to "Gym" is stored and raised.
                if (string.Equals(_cardTypeName, value, StringComparison.Ordinal))
                    return;
                _cardTypeName = value;
                // HasError is computed from the name, so listeners are told to re-read it whenever
                // the name changes; it is announced both by name and through BaseModel's
                // expression overload.
                OnPropertyChanged<bool>(nameof(HasError));
                OnPropertyChanged<string>(nameof(CardTypeName));
                OnPropertyChanged(() => HasError);
            }
        }

        string _iconString;
        public string IconString
        {
            get => _iconString;
            set
            {
                // Unlike the name, icon and colour strings ignore case: "#FF0000" to "#ff0000" is
                // not a change.
                if (string.Equals(_iconString, value, StringComparison.OrdinalIgnoreCase))
                    return;
                _iconString = value;
                OnPropertyChanged<string>(nameof(IconString));
            }
        }

        string _colorDark;
        public string ColorDark
        {
            get => _colorDark;
            set
            {
                if (string.Equals(_colorDark, value, StringComparison.OrdinalIgnoreCase))
                    return;
                _colorDark = value;
                OnPropertyChanged<string>(nameof(ColorDark));
            }
        }

        string _colorLight;
        public string ColorLight
        {
            get => _colorLight;
            set
            {
                if (string.Equals(_colorLight, value, StringComparison.OrdinalIgnoreCase))
                    return;
                _colorLight = value;
                OnPropertyChanged<string>(nameof(ColorLight));
            }
        }

        /// <summary>
        /// A null name gives null?.Length, and null &gt; 15 is false, so no error; "Loyalty Card
        /// Type" (17 characters) gives true.
        /// </summary>
        [JsonIgnore]
        public bool HasError => CardTypeName?.Length > 15;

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

        Guid _B2CId;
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
        /// Whether this row is kept encrypted for a Dropbox or iCloud profile, and that profile's
        /// name (compared with DbManager.CurrentProfile).
        /// </summary>
        [JsonIgnore]
        public bool EncryptProfileDropbox { get; set; }
        [JsonIgnore]
        public string ProfileNameDropbox { get; set; }
        [JsonIgnore]
        public bool EncryptProfileIcloud { get; set; }
        [JsonIgnore]
        public string ProfileNameIcloud { get; set; }

        /// <summary>
        /// Names of the stored properties whose values differ from the original's; every one of
        /// them when there is no original.
        /// </summary>
        public List<string> GetChangedProperties(CardTypeModel original)
        {
            // Takes every public read-write, non-indexed property, inherited and [JsonIgnore] ones
            // included, so the read-only HasError and the private IsDisplayedOnTabs are left out.
            // Values compare with object.Equals: value types by value, strings ordinally and
            // case-sensitively. Example: if only Order went from 1 to 2 and ModifiedTicks moved,
            // the list holds "Order" and "ModifiedTicks", in the order reflection returns them. A
            // null original returns every qualifying name, the four auto-properties among them.
            return typeof(CardTypeModel).GetProperties()
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                .Where(p => original == null || !Equals(p.GetValue(this), p.GetValue(original)))
                .Select(p => p.Name).ToList();
        }

        /// <summary>
        /// Shallow copy of all fields without running setters; comparing the copy with its source
        /// through GetChangedProperties gives no changes for the properties declared here until one
        /// of them is edited.
        /// </summary>
        public CardTypeModel CloneCardType()
        {
            return (CardTypeModel)MemberwiseClone();
        }
    }
}
