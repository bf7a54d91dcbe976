/*
 * Models a stored pass or card. PassKitModel holds its appearance, images, colors and field
 * layouts, and derives display values from Merchant and CardTypeId. The field and barcode lists
 * are marked [Ignore] for SQLite, so their contents reach storage only as the JSON strings that
 * SerializePassModelToJson fills. DeserializePassModelToLists rebuilds the lists after loading and
 * merges in cached attributed values by key. ExtendedPassField adds layout and validation data to
 * AcField; PassMerchantInfo and DefaultArgs are small containers used alongside it.
 */
using Cm.Common;
using Cm.Common.Models;
using CardManager.Models.Base;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Config.CardManager;

namespace CardManager.Models
{
    /// <summary>
    /// Neither list is initialized here, so both are null until assigned, and nothing links an
    /// entry in one list to an entry in the other.
    /// </summary>
    public class PassMerchantInfo
    {
        public List<PassKitModel> Passes { get; set; }
        public List<CardMerchantInfo> CardsMerchantInfo { get; set; }
    }

    /// <summary>
    /// Each setter compares with the current value and returns early, so OnPropertyChanged is
    /// called only when the value actually differs.
    /// </summary>
    public class PassKitModel : BaseModel
    {
        /// <summary>
        /// These stay null until a getter first reads them; the getter then stores a new empty
        /// list.
        /// </summary>
        private List<AcField> _headerFields;

        private List<AcField> _primaryFields;

        private List<AcField> _secondaryFields;

        private List<AcField> _auxiliaryFields;

        private List<AcField> _backFields;

        private ObservableCollection<ExtendedPassField> _passFields;
        private List<AcBarcode> _barcodes;

        private string _merchant;

        private int _cardTypeId;

        private string _logoText;

        private string _logoSource;

        private Guid? _templateId;
        public Guid? TemplateId
        {
            get => _templateId;
            set
            {
                if (TemplateId == value)
                    return;
                _templateId = value;
                OnPropertyChanged();
            }
        }

        private string _templateName;
        /// <summary>
        /// Excluded from Newtonsoft JSON, unlike TemplateId, so a JSON round trip keeps the id but
        /// leaves this null.
        /// </summary>
        [JsonIgnore]
        public string TemplateName
        {
            get => _templateName;
            set
            {
                if (string.Equals(_templateName, value, StringComparison.Ordinal))
                    return;
                _templateName = value;
                OnPropertyChanged();
            }
        }

        private int _passTypeId;
        public int PassTypeId
        {
            get => _passTypeId;
            set
            {
                if (_passTypeId == value)
                    return;
                _passTypeId = value;
                OnPropertyChanged();
            }
        }

        private string _serialNumber;
        public string SerialNumber
        {
            get => _serialNumber;
            set
            {
                if (string.Equals(_serialNumber, value, StringComparison.Ordinal))
                    return;
                _serialNumber = value;
                OnPropertyChanged();
            }
        }
        private string _description;
        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal))
                    return;
                _description = value;
                OnPropertyChanged();
            }
        }
        private string _organizationName;
        public string OrganizationName
        {
            get => _organizationName;
            set
            {
                if (string.Equals(_organizationName, value, StringComparison.Ordinal))
                    return;
                _organizationName = value;
                OnPropertyChanged();
            }
        }

        private byte[] _icon;
        /// <summary>
        /// Equals on arrays compares references, so a new array with identical bytes still counts
        /// as a change, and the array is stored as given rather than copied. Logo, Strip, Thumbnail
        /// and Footer behave the same way.
        /// </summary>
        public byte[] Icon
        {
            get => _icon;
            set
            {
                if (Equals(Icon, value))
                    return;
                _icon = value;
                OnPropertyChanged();
            }
        }
        private byte[] _logo;
        public byte[] Logo
        {
            get => _logo;
            set
            {
                if (Equals(Logo, value))
                    return;
                _logo = value;
                OnPropertyChanged();
            }
        }
        private byte[] _strip;
        public byte[] Strip
        {
            get => _strip;
            set
            {
                if (Equals(Strip, value))
                    return;
                _strip = value;
                OnPropertyChanged();
            }
        }

        private byte[] _thumbnail;
        public byte[] Thumbnail
        {
            get => _thumbnail;
            set
            {
                if (Equals(Thumbnail, value))
                    return;
                _thumbnail = value;
                OnPropertyChanged();
            }
        }
        private byte[] _footer;
        public byte[] Footer
        {
            get => _footer;
            set
            {
                if (Equals(Footer, value))
                    return;
                _footer = value;
                OnPropertyChanged();
            }
        }

        private ImageTypeEnum _stripImageSource;
        public ImageTypeEnum StripImageSource
        {
            get => _stripImageSource;
            set
            {
                if (_stripImageSource == value)
                    return;
                _stripImageSource = value;
                OnPropertyChanged();
            }
        }

        private int? _stripMargin;

        public int? StripMargin
        {
            get => _stripMargin;
            set
            {
                if (StripMargin == value)
                    return;
                _stripMargin = value;
                OnPropertyChanged();
            }
        }

        private int? _stripRotation;

        public int? StripRotation
        {
            get => _stripRotation;
            set
            {
                if (StripRotation == value)
                    return;
                _stripRotation = value;
                OnPropertyChanged();
            }
        }
        private string _foregroundColor;
        public string ForegroundColor
        {
            get => _foregroundColor;
            set
            {
                if (string.Equals(_foregroundColor, value, StringComparison.Ordinal))
                    return;
                _foregroundColor = value;
                OnPropertyChanged();
            }
        }
        private string _backgroundColor;
        public string BackgroundColor
        {
            get => _backgroundColor;
            set
            {
                if (string.Equals(_backgroundColor, value, StringComparison.Ordinal))
                    return;
                _backgroundColor = value;
                OnPropertyChanged();
            }
        }
        private string _labelColor;
        public string LabelColor
        {
            get => _labelColor;
            set
            {
                if (string.Equals(_labelColor, value, StringComparison.Ordinal))
                    return;
                _labelColor = value;
                OnPropertyChanged();
            }
        }
        private DateTimeOffset? _expirationDateOffset;

        public DateTimeOffset? ExpirationDateOffset
        {
            get => _expirationDateOffset;
            set
            {
                // DateTimeOffset equality compares the UTC instant, so 10:00+02:00 and 08:00+00:00
                // are equal; setting one after the other returns early and keeps the old offset.
                if (ExpirationDateOffset == value)
                    return;
                _expirationDateOffset = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Also copies the text into Merchant, which refreshes the merchant-dependent placeholders.
        /// An unchanged value returns before that step, so Merchant can differ from LogoText once
        /// Merchant has been set on its own.
        /// </summary>
        public string LogoText
        {
            get => _logoText;
            set
            {
                if (string.Equals(_logoText, value, StringComparison.Ordinal))
                    return;
                _logoText = value;
                OnPropertyChanged();
                Merchant = value;
            }
        }

        private int? _logoMaxLength;
        public int? LogoMaxLength
        {
            get => _logoMaxLength;
            set
            {
                if (LogoMaxLength == value)
                    return;
                _logoMaxLength = value;
                OnPropertyChanged();
            }
        }
        private string _fallBackLogoText;
        public string FallBackLogoText
        {
            get => _fallBackLogoText;
            set
            {
                if (string.Equals(_fallBackLogoText, value, StringComparison.Ordinal))
                    return;
                _fallBackLogoText = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The getter has a side effect: it stores Constants.NoLogoImage in place of null. A later
        /// assignment of that same value is then treated as unchanged and does not notify.
        /// </summary>
        public string LogoSource
        {
            get
            {
                if (_logoSource == null)
                    _logoSource = Constants.NoLogoImage;
                return _logoSource;
            }
            set
            {
                if (string.Equals(_logoSource, value, StringComparison.Ordinal))
                    return;
                _logoSource = value;
                OnPropertyChanged();
            }
        }

        private string _imageBackgroundColorString;
        public string ImageBackgroundColorString
        {
            get => _imageBackgroundColorString;
            set
            {
                if (string.Equals(_imageBackgroundColorString, value, StringComparison.Ordinal))
                    return;
                _imageBackgroundColorString = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The getter never returns null. The setter compares list references, so reassigning the
        /// same list after editing it does not notify, while assigning null makes the next read
        /// create a fresh empty list.
        /// </summary>
        [Ignore]
        public List<AcField> HeaderFields
        {
            get => _headerFields ?? (_headerFields = new List<AcField>());
            set
            {
                if (Equals(HeaderFields, value))
                    return;
                _headerFields = value;
                OnPropertyChanged();
            }
        }
        [Ignore]
        public List<AcField> PrimaryFields
        {
            get => _primaryFields ?? (_primaryFields = new List<AcField>());
            set
            {
                if (Equals(PrimaryFields, value))
                    return;
                _primaryFields = value;
                OnPropertyChanged();
            }
        }
        [Ignore]
        public List<AcField> SecondaryFields
        {
            get => _secondaryFields ?? (_secondaryFields = new List<AcField>());
            set
            {
                if (Equals(SecondaryFields, value))
                    return;
                _secondaryFields = value;
                OnPropertyChanged();
            }
        }
        [Ignore]
        public List<AcField> AuxiliaryFields
        {
            get => _auxiliaryFields ?? (_auxiliaryFields = new List<AcField>());
            set
            {
                if (Equals(AuxiliaryFields, value))
                    return;
                _auxiliaryFields = value;
                OnPropertyChanged();
            }
        }
        [Ignore]
        public List<AcField> BackFields
        {
            get => _backFields ?? (_backFields = new List<AcField>());
            set
            {
                if (Equals(BackFields, value))
                    return;
                _backFields = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Excluded from both SQLite and JSON, so PassFieldsJson is its only persisted form.
        /// DeserializePassModelToLists clears and refills this same instance instead of replacing
        /// it, so the setter does not notify for those edits.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public ObservableCollection<ExtendedPassField> PassFields
        {
            get => _passFields ?? (_passFields = new ObservableCollection<ExtendedPassField>());
            set
            {
                if (Equals(PassFields, value))
                    return;
                _passFields = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Skipped by SQLite but, unlike PassFields, still written to JSON.
        /// </summary>
        [Ignore]
        public List<AcBarcode> Barcodes
        {
            get => _barcodes ?? (_barcodes = new List<AcBarcode>());
            set
            {
                if (Equals(Barcodes, value))
                    return;
                _barcodes = value;
                OnPropertyChanged();
            }
        }

        string _barcodesListJson;
        /// <summary>
        /// The reverse of Barcodes: kept out of JSON but not marked [Ignore]. It is refreshed only
        /// by SerializePassModelToJson, so edits to Barcodes are missing here until that runs.
        /// </summary>
        [JsonIgnore]
        public string BarcodesListJson
        {
            get => _barcodesListJson;
            set
            {
                if (string.Equals(_barcodesListJson, value, StringComparison.Ordinal))
                    return;
                _barcodesListJson = value;
                OnPropertyChanged();
            }
        }
        string _passFieldsJson;
        [JsonIgnore]
        public string PassFieldsJson
        {
            get => _passFieldsJson;
            set
            {
                if (string.Equals(_passFieldsJson, value, StringComparison.Ordinal))
                    return;
                _passFieldsJson = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Notifies the three computed members that read Merchant, both by name and through the
        /// expression overload.
        /// </summary>
        public string Merchant
        {
            get => _merchant;
            set
            {
                if (string.Equals(_merchant, value, StringComparison.Ordinal))
                    return;
                _merchant = value;
                OnPropertyChanged(nameof(FormattedMerchant));
                OnPropertyChanged(nameof(PinPlaceHolder));
                OnPropertyChanged(nameof(CardNumberStoreCardPlaceHolder));
                OnPropertyChanged(nameof(Merchant));
                OnPropertyChanged(() => FormattedMerchant);
                OnPropertyChanged(() => PinPlaceHolder);
                OnPropertyChanged(() => CardNumberStoreCardPlaceHolder);
            }
        }

        /// <summary>
        /// Reading through the getters means an unset list is serialized as an empty list, not
        /// null. Later list edits are not captured until this runs again.
        /// </summary>
        public void SerializePassModelToJson()
        {
            BarcodesListJson = Helpers.SerializeToJson(Barcodes, true);
            PassFieldsJson = Helpers.SerializeToJson(PassFields, true);
        }

        /// <summary>
        /// Takes each field's structure and order from inputFields and only AttributedValue from
        /// the cached PassFieldsJson, and restores Barcodes from BarcodesListJson. Null or empty
        /// input returns at once, leaving Barcodes and PassFields untouched.
        /// </summary>
        public void DeserializePassModelToLists(List<ExtendedPassField> inputFields)
        {
            if (inputFields == null || !inputFields.Any())
                return;

            //order by row
            inputFields = inputFields.OrderBy(x => x.Row).ToList();

            // The stable OrderBy above keeps fields with equal Row in input order. Its result
            // holds the same field objects, so the copied attributed values also change the
            // caller's instances.
            Barcodes = Helpers.DeserializeToObject<List<AcBarcode>>(BarcodesListJson);
            var passFields = Helpers.DeserializeToObject<List<ExtendedPassField>>(PassFieldsJson);
            PassFields.Clear();// if this is a pass, use only server returned fields, only use cached layout to set attributed values

            if (passFields == null || !passFields.Any())
            {
                inputFields.ForEach(field => PassFields.Add(field));
                return;
            }

            // Example: input B (row 1) and A (row 2), cache holding A and C. PassFields becomes B,
            // A; A takes the cached AttributedValue, B keeps its own, and C is dropped because
            // only input fields are added.
            foreach (var inputField in inputFields)
            {
                // With duplicate keys in the cache, only the first match is used.
                var cachedField = passFields.FirstOrDefault(x => x.Key == inputField.Key);

                if (cachedField != null)
                {
                    inputField.AttributedValue = cachedField.AttributedValue;
                }

                PassFields.Add(inputField);
            }
        }

        public PassKitModel() { }

        /// <summary>
        /// The five section lists end up holding new AcField objects built from pkm.PassFields,
        /// grouped by PassFieldType and kept in source order. Image arrays are shared by reference.
        /// TemplateId, TemplateName, CardTypeId, LogoMaxLength, FallBackLogoText, Barcodes,
        /// PassFields and the JSON strings are not assigned and keep their defaults.
        /// </summary>
        public PassKitModel(PassKitModel pkm) //C(opy)tor, we want all the collections to be populated instead of just references ... 
        {
            SerialNumber = pkm.SerialNumber;
            Description = pkm.Description;
            OrganizationName = pkm.OrganizationName;
            Icon = pkm.Icon;
            Logo = pkm.Logo;
            // Reading pkm.LogoSource writes the placeholder into pkm itself when its source is
            // null, so the copy never starts with null here.
            LogoSource = pkm.LogoSource;
            Strip = pkm.Strip;
            Thumbnail = pkm.Thumbnail;
            Footer = pkm.Footer;
            ExpirationDateOffset = pkm.ExpirationDateOffset;
            // This setter overwrites Merchant with the logo text. The later Merchant assignment
            // runs afterwards, so the copy ends with pkm's Merchant.
            LogoText = pkm.LogoText;
            ImageBackgroundColorString = pkm.ImageBackgroundColorString;
            // These assignments copy the source's lists into new list instances. The Clear calls
            // below empty only those copies, so pkm keeps its lists. The for-each loop reads only
            // pkm.PassFields, so this ordering does not lose the fields being copied.
            HeaderFields = new List<AcField>(pkm.HeaderFields);
            PrimaryFields = new List<AcField>(pkm.PrimaryFields);
            SecondaryFields = new List<AcField>(pkm.SecondaryFields);
            AuxiliaryFields = new List<AcField>(pkm.AuxiliaryFields);
            BackFields = new List<AcField>(pkm.BackFields);
            Merchant = pkm.Merchant;
            StripImageSource = pkm.StripImageSource;
            StripMargin = pkm.StripMargin;
            StripRotation = pkm.StripRotation;
            PassTypeId = pkm.PassTypeId;
            ForegroundColor = pkm.ForegroundColor;
            BackgroundColor = pkm.BackgroundColor;
            LabelColor = pkm.LabelColor;

            HeaderFields.Clear();
            PrimaryFields.Clear();
            SecondaryFields.Clear();
            AuxiliaryFields.Clear();
            BackFields.Clear();

            foreach (var field in pkm.PassFields)
            {

                var newField = new AcField(field);

                // A field whose PassFieldType matches none of these cases is not copied.
                switch (field.PassFieldType)
                {
                    case PassFieldType.HeaderField:
                        HeaderFields.Add(newField);
                        break;
                    case PassFieldType.PrimaryField:
                        PrimaryFields.Add(newField);
                        break;
                    case PassFieldType.SecondaryField:
                        SecondaryFields.Add(newField);
                        break;
                    case PassFieldType.AuxiliaryField:
                        AuxiliaryFields.Add(newField);
                        break;
                    case PassFieldType.BackField:
                        BackFields.Add(newField);
                        break;
                }
            }
        }

        /// <summary>
        /// Notifies every computed member that reads CardTypeId. FormattedMerchant is not among
        /// them because it reads only Merchant.
        /// </summary>
        public int CardTypeId
        {
            get => _cardTypeId;
            set
            {
                if (_cardTypeId == value)
                    return;

                _cardTypeId = value;
                OnPropertyChanged(nameof(PinPlaceHolder));
                OnPropertyChanged(nameof(CardTypeColor));
                OnPropertyChanged(nameof(CardTypeLabelColor));
                OnPropertyChanged(nameof(CardNumberStoreCardPlaceHolder));
                OnPropertyChanged(nameof(CardTypeId));
                OnPropertyChanged(() => CardTypeColor);
                OnPropertyChanged(() => CardTypeLabelColor);
            }
        }

        /// <summary>
        /// A null or whitespace-only Merchant, such as "  ", yields a single space rather than an
        /// empty string.
        /// </summary>
        [JsonIgnore]
        public string FormattedMerchant => !string.IsNullOrWhiteSpace(Merchant) ? Merchant : " ";

        /// <summary>
        /// Recomputed on each read, using the UI culture's two-letter code, for example "en". A
        /// culture change raises no notification.
        /// </summary>
        [JsonIgnore]
        public string PinPlaceHolder => CardServices.GetPinPlaceholder(Merchant, CardTypeId, CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);

        /// <summary>
        /// The enum cast does not check that the int names a defined category. The returned hex
        /// string is parsed by Color.FromHex.
        /// </summary>
        [JsonIgnore]
        public Color CardTypeColor => Color.FromHex(CardServices.GetCardTypeColor((CardServices.Category)CardTypeId));

        /// <summary>
        /// Any value outside these three categories, including an int that names no category, falls
        /// to green.
        /// </summary>
        [JsonIgnore]
        public Color CardTypeLabelColor =>
            (CardServices.Category)CardTypeId switch
            {
                CardServices.Category.Gift => AppStyles.textColorPrimary,
                CardServices.Category.Loyalty => AppStyles.textColorSecondary,
                CardServices.Category.Membership => AppStyles.textColorPrimary,
                _ => Color.Green
            };

        private string _cardNumberPassPlaceHolder;
        [JsonIgnore]
        public string CardNumberPassPlaceHolder
        {
            get => _cardNumberPassPlaceHolder;
            set
            {
                if (string.Equals(_cardNumberPassPlaceHolder, value, StringComparison.Ordinal))
                    return;
                _cardNumberPassPlaceHolder = value;
                OnPropertyChanged();
            }
        }
        [JsonIgnore]
        public string CardNumberStoreCardPlaceHolder => GetCardNumberStoreCardPlaceholder();
            
        /// <summary>
        /// Gives ClaimCode only for a Gift card whose Merchant contains the literal checked below,
        /// in any letter case. A null Merchant or any other card type gets CardOrBarcodeNumber.
        /// Example: the same matching merchant text on a Loyalty card still yields
        /// CardOrBarcodeNumber.
        /// </summary>
        private string GetCardNumberStoreCardPlaceholder()
        {
            if (Merchant == null || CardTypeId != (int)CardServices.Category.Gift)
                return CardManager.Standard.Resx.AppResources.CardOrBarcodeNumber;

            if (Merchant?.Contains("Amazon", StringComparison.CurrentCultureIgnoreCase) ?? false)
                return CardManager.Standard.Resx.AppResources.ClaimCode;

            return CardManager.Standard.Resx.AppResources.CardOrBarcodeNumber;
        }
    }

    /// <summary>
    /// Carries the data used to lay out and edit a pass field. PassKitModel's copy constructor uses
    /// PassFieldType to choose a section, and DeserializePassModelToLists orders fields by Row and
    /// matches them by Key.
    /// </summary>
    public class ExtendedPassField : AcField
    {
        public ExtendedPassField() { }
        public ExtendedPassField(string key, string label, PassFieldType passFieldType, PassControlType passControlType, int row, AcFieldType fieldType = AcFieldType.StandardField, string hintText = null, bool isRequired = false, int? maxLength = null)
        {
            Key = key;
            Label = label;
            PassFieldType = passFieldType;
            PassControlType = passControlType;
            // A null hint falls back to the label, so HintText is null only when the label is.
            HintText = hintText ?? label;
            Row = row;
            FieldType = fieldType;
            IsRequired = isRequired;
            MaxLength = maxLength;

            // Only these three field types set DateStyle and TimeStyle; any other type keeps
            // whatever AcField gives it.
            switch (fieldType)
            {
                case AcFieldType.DateTimeField:
                    DateStyle = AcFieldDateTimeStyle.PKDateStyleFull;
                    TimeStyle = AcFieldDateTimeStyle.PKDateStyleShort;
                    break;

                case AcFieldType.DateOnlyField:
                    DateStyle = AcFieldDateTimeStyle.PKDateStyleShort;
                    TimeStyle = AcFieldDateTimeStyle.PKDateStyleFull;
                    break;

                case AcFieldType.TimeOnlyField:
                    DateStyle = AcFieldDateTimeStyle.PKDateStyleFull;
                    TimeStyle = AcFieldDateTimeStyle.PKDateStyleFull;
                    break;
            }
        }

        public PassFieldType PassFieldType { get; set; }
        public PassControlType PassControlType { get; set; }
        public string HintText { get; set; }
        public bool IsRequired { get; set; }
        public bool HasValidationError { get; set; }
        public int? MaxLength { get; set; }
    }

    /// <summary>
    /// The constructor requires a SourceEnum value, so Source is non-null after construction and
    /// can become null only through later assignment. CurrentCard defaults to null.
    /// </summary>
    public class DefaultArgs
    {
        public DefaultArgs(SourceEnum source, CardModel currentCard = null)
        {
            Source = source;
            CurrentCard = currentCard;
        }

        public SourceEnum? Source { get; set; }
        public CardModel CurrentCard { get; set; }
    }
}
