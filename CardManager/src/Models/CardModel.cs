/*
 * Holds one card as a bindable model: each stored value sits in a private field behind a property
 * whose setter returns early on an unchanged value and otherwise raises change notifications,
 * including for computed display text such as the formatted number, balance, PIN and expiry.
 * Attributes split persistence: JsonIgnore members stay out of JSON, and SQLite.Ignore members
 * stay out of the database, so the balance history list is stored through its JSON string.
 * Client-encrypted cards are read through a shallow clone whose number, scanned number, PIN and
 * notes are decrypted with a passphrase. Barcode handling checks the card number against
 * per-format regex rules from AppData and can step on to the next format whose rule matches. Three
 * small result and lookup types follow the model.
 */
using CardManager.Config;
using CardManager.Extensions;
using CardManager.Models;
using CardManager.Security;
using CardManager.Standard.Resx;
using Cm.Common;
using static Cm.Common.CardServices;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using Helpers = Cm.Common.Helpers;

namespace CardManager.Models
{
    /// <summary>
    /// Two cards count as equal when their CardGuidDevice values match, so list lookups and
    /// comparisons treat a clone or a decrypted copy as the same card.
    /// </summary>
    public class CardModel : PassKitModel, IProfileListModel, IEquatable<CardModel>
    {
        #region Private Fields

        /// <summary>
        /// Backing fields for the notifying properties below; each is written only through its
        /// property so that change notifications fire.
        /// </summary>
        private string _cardNumber;
        private string _pin;
        /// <summary>
        /// Created lazily on first read of Transformations and then reused for the life of the
        /// instance.
        /// </summary>
        List<ITransformation> transformations;
        private int _barcodeFormat;
        private DateTime? _expirationDate;
        private bool isDefault;
        private Guid? cardMerchantInfoGuid;
		private Guid? cardGuidDevice;
        private int cardIdServer;
        private int? merchantId;
        private Guid? cardTypeGuid;
        private long modifiedTicks;
        private string truncatedCardNumber;
        /// <summary>
        /// Raw text read by the scanner, kept apart from the number the user may edit so the two
        /// can be compared.
        /// </summary>
        private string cardNumberScanned;
        private int clientEncryptionVersion;
        private string balance;
        private ObservableCollection<BalanceHistoryModel> balanceHistoryList;
        private string balanceHistoryJson;
        private bool isBalanceFocused;
        private string notes;
        private bool isCompleted;
        private int barcodeFormatPrevious;
        private int? barcodeFormatScanned;
        private int? barcodeFormatDefault;
        private byte[] cardFrontImage;
        private byte[] cardBackImage;
        private bool? isCardInWallet;
        private int? cardCount;
        private bool changesSyncedWithServer;
        private bool changesSyncedWithDropbox;
        private bool changesSyncedWithiCloud;
        private bool? containsControlCharacters;
        private string controlCharacters;
        Guid b2CId;
        private bool isClientEncrypted;

        #endregion

        #region Constructors

        public CardModel()
        {
        }

        /// <summary>
        /// A newly scanned card records the scanned format both as its current format and as the
        /// scanned one, so later format changes can still be compared with what the scanner saw.
        /// </summary>
        public CardModel(ZXing.BarcodeFormat barcodeFormat)
        {
			BarcodeFormat = (int)barcodeFormat;
			BarcodeFormatScanned = (int)barcodeFormat;
		}

		#endregion

		#region Properties

        /// <summary>
        /// Every setter in this region follows the same pattern: an equal value returns before
        /// anything is assigned, which keeps bindings from receiving change events that carry no
        /// change.
        /// </summary>
        public bool IsDefaultCard
        {
            get => isDefault;
            set
            {
                if (isDefault == value)
                    return;

                isDefault = value;
                OnPropertyChanged();
            }
        }

        public Guid? CardMerchantInfoGuid
        {
            get => cardMerchantInfoGuid;
            set
            {
                if (CardMerchantInfoGuid == value)
                    return;

                cardMerchantInfoGuid = value;
                OnPropertyChanged();
            }
        }

        public Guid? CardGuidDevice
        {
            get => cardGuidDevice;
            set
            {
                if (CardGuidDevice == value)
                    return;

                cardGuidDevice = value;
                OnPropertyChanged();
            }
        }

        public int CardIdServer
        {
            get => cardIdServer;
            set
            {
                if (cardIdServer == value)
                    return;

                cardIdServer = value;
                OnPropertyChanged();
            }
        }

        public int? MerchantId
        {
            get => merchantId;
            set
            {
                if (MerchantId == value)
                    return;

                merchantId = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Changing the number also notifies the three computed properties built from it, so bound
        /// views showing the formatted or spaced number or the mismatch flag refresh too.
        /// </summary>
        public string CardNumber
        {
            get => _cardNumber;
            set
            {
                // string.Equals treats two nulls as equal, so clearing an already empty number
                // raises nothing.
                if (string.Equals(_cardNumber, value))
                    return;

                _cardNumber = value;
                OnPropertyChanged(nameof(FormattedCardNumber));
                OnPropertyChanged(nameof(FormattedDisplayedCardNumber));
                OnPropertyChanged(nameof(CardNumberScannedMismatch));
                OnPropertyChanged();

                OnPropertyChanged(() => FormattedCardNumber);
                OnPropertyChanged(() => FormattedDisplayedCardNumber);
                OnPropertyChanged(() => CardNumberScannedMismatch);
            }
        }

        public Guid? CardTypeGuid
        {
            get => cardTypeGuid;
            set
            {
                if (CardTypeGuid == value)
                    return;

                cardTypeGuid = value;
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public long ModifiedTicks
        {
            get => modifiedTicks;
            set
            {
                if (modifiedTicks == value)
                    return;

                modifiedTicks = value;
                OnPropertyChanged();
            }

        }

        [JsonIgnore]
        public string TruncatedCardNumber
        {
            get => truncatedCardNumber;
            set
            {
                if (string.Equals(truncatedCardNumber, value))
                    return;

                truncatedCardNumber = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only the mismatch flag depends on the scanned text, so it is the only computed property
        /// notified besides this one.
        /// </summary>
        public String CardNumberScanned
        {
            get => cardNumberScanned;
            set
            {
                if (string.Equals(cardNumberScanned, value))
                    return;

                cardNumberScanned = value;
                OnPropertyChanged(nameof(CardNumberScannedMismatch));
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public string FormattedCardNumber
        {
            get
            {
				// Formatting depends on both the number and the barcode format, which is why the
				// BarcodeFormat setter also notifies this property.
				return FormatCardNumber(CardNumber,BarcodeFormatEnum);
            }
        }

        [JsonIgnore]
        public string FormattedDisplayedCardNumber
        {
            get
            {
				return FormatDisplayedCardNumber(CardNumber, BarcodeFormatEnum);
            }
        }

        [JsonIgnore]
        public int ClientEncryptionVersion
        {
            get => clientEncryptionVersion;
            set
            {
                if (clientEncryptionVersion == value)
                    return;

                clientEncryptionVersion = value;
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public bool CardNumberScannedMismatch
        {
            get
            {
                //Card barcode not scanned
                if (string.IsNullOrWhiteSpace(CardNumberScanned)) 
                    return true;

                //Entered Card == Scanned Card
                return CardNumber != CardNumberScanned?.CleanBarcode(BarcodeFormatEnum);    
            }
        }

        public string Pin
        {
            get => _pin;
            set
            {
                if (string.Equals(_pin, value))
                    return;

                _pin = value;
                OnPropertyChanged(nameof(FormattedPin));
                OnPropertyChanged();

                OnPropertyChanged(() => FormattedPin);
            }
        }

        /// <summary>
        /// Read-only text computed on each access from Pin; it is empty when no PIN is set.
        /// </summary>
        [JsonIgnore]
        public string FormattedPin =>
            GetFormatedPin();

        public string FormattedBalance
        {
            get
            {
                // Only gift cards show a balance; every other category gets an empty string, not
                // null.
                if(CardTypeId != (int)Category.Gift)
                {
                    return string.Empty;
                }

                // The stored text is parsed with the invariant-culture helper, then formatted as
                // currency in the current culture.
                return Balance.ToSafeDecimalUniversalCulture()?.ToString("C");
            }
        }

        /// <summary>
        /// Several computed properties read the format, so all of them are notified along with the
        /// enum view of it.
        /// </summary>
        public int BarcodeFormat
        {
            get => _barcodeFormat;
            set
            {
                if (_barcodeFormat == value)
                    return;

                _barcodeFormat = value;
                OnPropertyChanged(nameof(BarcodeFormatEnum));
                OnPropertyChanged(nameof(FormattedCardNumber));
                OnPropertyChanged(nameof(FormattedDisplayedCardNumber));
                OnPropertyChanged(nameof(CardNumberScannedMismatch));
                OnPropertyChanged();

                OnPropertyChanged(() => BarcodeFormatEnum);
            }
        }

        [JsonIgnore]
        public ZXing.BarcodeFormat BarcodeFormatEnum =>
            ConvertToZXingBarcodeFormatEnum(BarcodeFormat);

        /// <summary>
        /// Any int that is not a named member of ZXing.BarcodeFormat comes back as AZTEC, so
        /// callers always receive a defined value.
        /// </summary>
        static ZXing.BarcodeFormat ConvertToZXingBarcodeFormatEnum(int barcodeFormatInt)
        {
            if (!Enum.IsDefined(typeof(ZXing.BarcodeFormat), barcodeFormatInt))
                return ZXing.BarcodeFormat.AZTEC;

            return (ZXing.BarcodeFormat)barcodeFormatInt;
        }

        /// <summary>
        /// Both FormattedBalance and BalanceEdit are computed from this text, so both are notified
        /// when it changes.
        /// </summary>
        public string Balance
        {
            get => balance;
            set
            {
                if (string.Equals(balance, value))
                    return;

                balance = value;
                OnPropertyChanged(nameof(FormattedBalance));
                OnPropertyChanged(nameof(BalanceEdit));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Not stored in the database; SerializeToBalanceHistoryJson must run before saving so the
        /// list reaches BalanceHistoryJson, and DeserializeToBalanceHistoryList after loading to
        /// rebuild it.
        /// </summary>
        [SQLite.Ignore]
        [JsonIgnore]
        public ObservableCollection<BalanceHistoryModel> BalanceHistoryList
        {
            get => balanceHistoryList;
            set
            {
                // Equals here compares references, so a new collection with the same entries still
                // counts as a change.
                if (Equals(BalanceHistoryList, value))
                    return;

                balanceHistoryList = value;
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public string BalanceHistoryJson
        {
            get => balanceHistoryJson;
            set
            {
                if (string.Equals(balanceHistoryJson, value))
                    return;

                balanceHistoryJson = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Drives BalanceEdit: while the balance field has focus the raw text is shown for editing,
        /// and otherwise the currency form is shown.
        /// </summary>
        [JsonIgnore]
        public bool IsBalanceFocused
        {
            get => isBalanceFocused;
            set
            {
                if (isBalanceFocused == value)
                    return;

                isBalanceFocused = value;
                OnPropertyChanged(nameof(BalanceEdit));
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public string BalanceEdit
        {
            get
            {
                if (IsBalanceFocused)
                {
                    return Balance;
                }
                else
                {
                    return Balance.ToSafeDecimalUniversalCulture()?.ToString("C"); ;
                }
            }
            set
            {
                // Compares against what is currently shown, not the stored Balance, so writing
                // back the same currency text that was displayed leaves Balance untouched.
                if (string.Equals(BalanceEdit, value))
                    return;

                // Assigning Balance raises the notifications for FormattedBalance and BalanceEdit
                // through its own setter.
                Balance = value;
                OnPropertyChanged(() => FormattedBalance);
                OnPropertyChanged();
            }
        }

        public string Notes
        {
            get => notes;
            set
            {
                if (string.Equals(notes, value))
                    return;

                notes = value;
                OnPropertyChanged();
            }
        }

        public bool IsCompleted
        {
            get => isCompleted;
            set
            {
                if (isCompleted == value)
                    return;

                isCompleted = value;
                OnPropertyChanged();
            }
        }

        public int BarcodeFormatPrevious
        {
            get => barcodeFormatPrevious;
            set
            {
                if (barcodeFormatPrevious == value)
                    return;

                barcodeFormatPrevious = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The format first read by the scanner, kept apart from BarcodeFormat, which the user may
        /// change later.
        /// </summary>
        public int? BarcodeFormatScanned
        {
            get => barcodeFormatScanned;
            set
            {
                if (BarcodeFormatScanned == value)
                    return;

                barcodeFormatScanned = value;
                OnPropertyChanged();
            }
        }

        public int? BarcodeFormatDefault
        {
            get => barcodeFormatDefault;
            set
            {
                if (BarcodeFormatDefault == value)
                    return;

                barcodeFormatDefault = value;
                OnPropertyChanged();
            }
        }

        public DateTime? ExpirationDate
        {
            get => _expirationDate;
            set
            {
                if (ExpirationDate == value)
                    return;

                _expirationDate = value;
                // Keeps ExpirationDateOffset in step with the date whenever the date changes,
                // including when it is cleared to null.
                ExpirationDateOffset = value.ToSafeDateTimeOffset();
                OnPropertyChanged(nameof(FormattedExpirationDate));
				OnPropertyChanged(nameof(DisplayExpirationDate));
				OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public string FormattedExpirationDate =>
            ExpirationDate?.ToString("d");

        public byte[] CardFrontImage
        {
            get => cardFrontImage;
            set
            {
                // Byte arrays are compared by reference here, so a new array with the same image
                // bytes still counts as a change.
                if (Equals(CardFrontImage, value))
                    return;

                cardFrontImage = value;
                OnPropertyChanged();
            }
        }

        public byte[] CardBackImage
        {
            get => cardBackImage;
            set
            {
                if (Equals(CardBackImage, value))
                    return;

                cardBackImage = value;
                OnPropertyChanged();
            }
        }

        public bool? IsCardInWallet
        {
            get => isCardInWallet;
            set
            {
                if (IsCardInWallet == value)
                    return;

                isCardInWallet = value;
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public int? CardCount
        {
            get => cardCount;
            set
            {
                if (CardCount == value)
                    return;

                cardCount = value;
                OnPropertyChanged(nameof(CardCountLabel));
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public string CardCountLabel
        {
            get
            {
                // Worked values: 2 gives "2 Cards", 1 gives "1 Card", 0 gives "0 Card"; a null
                // count fails the comparison and interpolates as empty, giving " Card".
                return CardCount > 1 ? $"{CardCount} Cards" : $"{CardCount} Card";
            }
        }

        [JsonIgnore]
		public string DisplayExpirationDate => ExpirationDate.HasValue
            ? $"{AppResources.Expires} {ExpirationDate?.Date.ToString("d")}"
            : null;

        [JsonIgnore]
        public bool ChangesSyncedWithServer
        {
            get => changesSyncedWithServer;
            set
            {
                if (changesSyncedWithServer == value)
                    return;

                changesSyncedWithServer = value;
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public bool ChangesSyncedWithDropbox
        {
            get => changesSyncedWithDropbox;
            set
            {
                if (changesSyncedWithDropbox == value)
                    return;

                changesSyncedWithDropbox = value;
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public bool ChangesSyncedWithiCloud
        {
            get => changesSyncedWithiCloud;
            set
            {
                if (changesSyncedWithiCloud == value)
                    return;

                changesSyncedWithiCloud = value;
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public List<ITransformation> Transformations =>
            transformations ?? (transformations = new List<ITransformation>{
            new RoundedTransformation(20d)});

        public bool? ContainsControlCharacters
		{
			get => containsControlCharacters;
			set
			{
				if (ContainsControlCharacters == value)
					return;

				containsControlCharacters = value;
				OnPropertyChanged();
			}
		}

        public string ControlCharacters
        {
            get => controlCharacters;
            set
            {
                if (string.Equals(controlCharacters, value))
                    return;

                controlCharacters = value;
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public Guid B2CId
        {
            get => b2CId;
            set
            {
                if (b2CId == value)
                    return;

                b2CId = value;
                OnPropertyChanged();
            }
        }

        public bool IsClientEncrypted
        {
            get => isClientEncrypted;
            set
            {
                if (isClientEncrypted == value)
                    return;

                isClientEncrypted = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The card's merchant info, held in memory once looked up.
        /// </summary>
        [SQLite.Ignore]
        [JsonIgnore]
        public CardMerchantInfo CardMerchantInfo { get; set; }

        [JsonIgnore]
        public string CardTypeImage
        {
            get
            {

                // A CardTypeId outside Gift, Loyalty and Membership gets the default glyph.
                // OtherCardTypeColor and GetCardTypeColor fall back to their defaults in the same
                // way.
                switch (CardTypeId)
                {
                    case (int)Category.Gift:
                        return "\uDB81\uDD85";
                    case (int)Category.Loyalty:
                        return "\uDB84\uDE18";
                    case (int)Category.Membership:
                        return "\uDB81\uDD86";
                    default:
                        return "\uDB81\uDD84";
                }
            }
        }

        /// <summary>
        /// Unlike GetCardTypeColor, this color does not depend on the app theme.
        /// </summary>
        [JsonIgnore]
        public Color OtherCardTypeColor
        {
            get
            {
                switch (CardTypeId)
                {
                    case (int)Category.Gift:
                        return Color.FromHex("#b3b3b3");
                    case (int)Category.Loyalty:
                        return Color.FromHex("#990000");
                    case (int)Category.Membership:
                        return Color.FromHex("#99cc99");
                    default:
                        return Color.Green;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Two cards that both lack a CardGuidDevice compare as equal, because comparing two empty
        /// nullable values gives true.
        /// </summary>
        public bool Equals(CardModel other)
        {
            return CardGuidDevice.Equals(other.CardGuidDevice);
        }

        /// <summary>
        /// Stores the current history list as JSON so it can be persisted, since the list itself is
        /// ignored by SQLite.
        /// </summary>
        public void SerializeToBalanceHistoryJson()
        {
            BalanceHistoryJson = Helpers.SerializeToJson(BalanceHistoryList, true);
        }

        /// <summary>
        /// Replaces BalanceHistoryList with what the stored JSON holds; when the helper gives null,
        /// the list becomes null and null is returned.
        /// </summary>
        public ObservableCollection<BalanceHistoryModel> DeserializeToBalanceHistoryList()
        {
            BalanceHistoryList = Helpers.DeserializeToObject<List<BalanceHistoryModel>>(BalanceHistoryJson)
                ?.ToObservable();

            return BalanceHistoryList;
        }

        /// <summary>
        /// Only an explicit Light app theme picks the first palette; Dark and Unspecified both use
        /// the second one, and categories outside the three named ones get the same green in either
        /// theme.
        /// </summary>
        public static string GetCardTypeColor(Category cardType)
        {
            if (Application.Current.UserAppTheme == OSAppTheme.Light)
			{
				switch (cardType)
				{
					case Category.Gift:
						return "#f0f4f7";
					case Category.Loyalty:
						return "#990000";
					case Category.Membership:
						return "#99cc99";
					default:
						return "#008000";
				}
			}
            else
            {
                switch (cardType)
                {
                    case Category.Gift:
                        return "#4f4e4e";
                    case Category.Loyalty:
                        return "#611c14";
                    case Category.Membership:
                        return "#466346";
                    default:
                        return "#008000";
                }
            }
        }

        /// <summary>
        /// For a PIN of "1234" the result is the PinPlaceHolder text, a colon, a space, then
        /// "1234"; a blank or whitespace-only PIN gives an empty string.
        /// </summary>
        public string GetFormatedPin()
        {
            if (string.IsNullOrWhiteSpace(Pin))
                return string.Empty;

            return $"{PinPlaceHolder}: {Pin}";
        }

        /// <summary>
        /// Returns a single space rather than null or an empty string when there is no number, or
        /// when the cleaned number is empty or longer than 80 characters; otherwise it returns the
        /// cleaned number.
        /// </summary>
        static string FormatCardNumber(string contents, ZXing.BarcodeFormat barcodeFormat)
        {
			if (contents == null)
				return " ";

            contents = contents.CleanBarcode(barcodeFormat);

			var length = contents.Length;

			if (length < 1 || length > 80)
				return " ";

			return contents;
		}

        /// <summary>
        /// The regex puts a space after every full run of four characters: "1234567890" becomes
        /// "1234 5678 90", and "12345678" becomes "12345678 " with a trailing space; no length
        /// limit is applied here.
        /// </summary>
        static string FormatDisplayedCardNumber(string contents, ZXing.BarcodeFormat barcodeFormat)
        {
			if (contents == null)
				return " ";

			contents = contents.CleanBarcode(barcodeFormat);

			return Regex.Replace(contents, ".{4}", "$0 ");
		}

        // Shallow copy
        public CardModel CloneCard()
        {
            // MemberwiseClone copies field values only, so the clone shares the image byte arrays,
            // the balance history collection and the transformation list with the original.
            return (CardModel)MemberwiseClone();
        }

        /// <summary>
        /// A client-encrypted card comes back as a decrypted copy under the stored passphrase;
        /// any other card comes back as itself. Null when decryption fails.
        /// </summary>
        public async Task<CardModel> DecryptCard()
        {
            // The passphrase is fetched only for encrypted cards; unencrypted cards pass null,
            // which PerformDecryptCard never uses.
            return PerformDecryptCard(IsClientEncrypted ? await SystemServices.GetPassPhrase() : null);
        }

        public CardModel PerformDecryptCard(string passPhrase)
        {
            // Returns the same instance, not a copy, so callers must not assume the result can be
            // changed without touching this card.
            if (!IsClientEncrypted)
                return this;
            try
            {
                // Decryption writes to a clone, so this card keeps its encrypted values and its
                // encrypted flag.
                var card = CloneCard();
                using (var crypto = new Crypto())
                {
                    // Each of the four fields goes through the same passphrase; an exception from
                    // any of them drops the whole copy and the method returns null.
                    card.CardNumber = crypto.DecryptString(CardNumber, passPhrase);
                    card.CardNumberScanned = crypto.DecryptString(CardNumberScanned, passPhrase);
                    card.Pin = crypto.DecryptString(Pin, passPhrase);
                    card.Notes = crypto.DecryptString(Notes, passPhrase);
                }
                // Marks the copy as plain text, so passing it back into PerformDecryptCard returns
                // it unchanged.
                card.IsClientEncrypted = false;
                card.ClientEncryptionVersion = 0;
                return card;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<string> DecryptCardNumber()
        {
            // Null when decryption fails, because DecryptCard returns null in that case.
            return IsClientEncrypted ? (await DecryptCard())?.CardNumber : CardNumber;
        }

        /// <summary>
        /// Every settable property goes back to the value of a new card.
        /// </summary>
        public void ResetDefaultValues()
        {
            new CardModel().CopyAll(this);
        }

        /// <summary>
        /// A barcode card (store card or no pass type) needs a merchant and a number; a pass needs
        /// its logo text.
        /// </summary>
        public bool ValidateInput()
        {
            // PassTypeId is read as a PassType; whitespace-only text counts as missing in both
            // branches, and any value outside the three barcode cases is held to the logo-text
            // check.
            switch ((PassType)PassTypeId)
            {
                case PassType.Unknown:
                case PassType.StoreCardOriginal:
                case PassType.StoreCard:
                    return !string.IsNullOrWhiteSpace(Merchant) && !string.IsNullOrWhiteSpace(CardNumber);
                default:
                    return !string.IsNullOrWhiteSpace(LogoText);
            }
        }

        /// <summary>
        /// The next format after the current one, in AppData.BarCodeEnums order and wrapping
        /// round, whose rule the card number meets; null when no other format fits.
        /// </summary>
        public ZXing.BarcodeFormat? GetNextAllowedBarCodeEnum()
        {
            // Only the format numbers are taken, in the order AppData lists the rules.
            var formats = BarcodeRules().Select(r => r.Item1).ToList();
            // When the current format has no rule, IndexOf gives -1, so the loop starts at index 0
            // and checks every format once.
            var start = formats.IndexOf(BarcodeFormat);
            for (var i = 1; i <= formats.Count; i++)
            {
                // Worked example: with formats [A, B, C] and the current one B at index 1, the
                // loop checks C, then A, then B, which the inequality check skips.
                var format = formats[(start + i) % formats.Count];
                if (format != BarcodeFormat && MeetsBarcodeRule(format))
                    return (ZXing.BarcodeFormat)format;
            }
            return null;
        }

        /// <summary>
        /// The current format when the card number meets its rule; otherwise the next format that
        /// fits, which becomes the card's format. Null when none fits.
        /// </summary>
        public ZXing.BarcodeFormat? ValidateOrSetNextBarCodeEnum()
        {
            // The current format is kept whenever it still fits, so a valid card is never moved
            // off its chosen format.
            if (MeetsBarcodeRule(BarcodeFormat))
                return (ZXing.BarcodeFormat)BarcodeFormat;
            var next = GetNextAllowedBarCodeEnum();
            if (next != null)
                BarcodeFormat = (int)next;
            return next;
        }

        /// <summary>
        /// Loads the shared AppData rule list on first use only; each entry pairs a format number
        /// with its regex pattern.
        /// </summary>
        static List<Tuple<int, string>> BarcodeRules()
        {
            if (AppData.BarCodeEnums == null)
                AppData.LoadBarCodeEnums();
            return AppData.BarCodeEnums;
        }

        bool MeetsBarcodeRule(int format)
        {
            // A format with no rule in the list never counts as met.
            var rule = BarcodeRules().FirstOrDefault(r => r.Item1 == format);
            // The number is cleaned for the format being tested, not the current one;
            // Regex.IsMatch finds a match anywhere in the text unless the pattern itself is
            // anchored.
            return rule != null && CardNumber != null
                && Regex.IsMatch(CardNumber.CleanBarcode((ZXing.BarcodeFormat)format), rule.Item2);
        }

		#endregion
	}

	/// <summary>
	/// Pairs a card with the result text from an update.
	/// </summary>
	public class CardUpdateResult
    {
        public CardModel Card { get; set; }
        public string UpdateResult { get; set; }
    }

    /// <summary>
    /// Same shape as CardUpdateResult, for merchant info instead of a card.
    /// </summary>
    public class CardMerchantInfoUpdateResult
    {
        public CardMerchantInfo Card { get; set; }
        public string UpdateResult { get; set; }
    }

    /// <summary>
    /// Carries the merchant name, optional merchant id and card type id for a card info lookup.
    /// </summary>
    public class GetCardInfoModel
    {
        public string Merchant { get; set; }
        public int? MerchantId { get; set; }
        public int CardTypeId { get; set; }
    }
}
