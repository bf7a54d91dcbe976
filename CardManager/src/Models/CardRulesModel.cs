/*
 * Holds one rule row keyed by merchant and card type, with optional barcode constraints: format,
 * minimum, exact and maximum length, and a numeric-only flag. Each setter stores a new value and
 * calls OnPropertyChanged with the property's name, but returns early when the value is unchanged,
 * so listeners never hear of no-op assignments. The nullable members let a rule leave any
 * constraint unset.
 */
using CardManager.Models.Base;
using SQLite;

namespace CardManager.Models
{
    public class CardRulesModel : BaseModel, IProfileListModel
    {
        int cardRulesId;
        int merchantId;
        int cardTypeId;
        int? barcodeFormat;
        /// <summary>
        /// The three length fields are independent; nothing here checks that minimum, exact and
        /// maximum lengths agree with one another.
        /// </summary>
        int? barcodeMinLength;
        int? barcodeLength;
        int? barcodeMaxLength;
        /// <summary>
        /// A bool? has three values, so null is kept apart from both true and false.
        /// </summary>
        bool? isOnlyNumeric;

        public int CardRulesId
        {
            get => cardRulesId;
            set
            {
                if (cardRulesId == value)
                    return;

                cardRulesId = value;
                OnPropertyChanged<int>(nameof(CardRulesId));
            }
        }

        public int MerchantId
        {
            get => merchantId;
            set
            {
                if (merchantId == value)
                    return;

                merchantId = value;
                OnPropertyChanged<int>(nameof(MerchantId));
            }
        }

        public int CardTypeId
        {
            get => cardTypeId;
            set
            {
                if (cardTypeId == value)
                    return;

                cardTypeId = value;
                OnPropertyChanged<int>(nameof(CardTypeId));
            }
        }

        public int? BarcodeFormat
        {
            get => barcodeFormat;
            set
            {
                // Compares through the getter, which returns the field, so it behaves like the
                // other checks; with lifted equality null equals null but null never equals 5, so
                // clearing a set value notifies once.
                if (BarcodeFormat == value)
                    return;

                barcodeFormat = value;
                OnPropertyChanged<int?>(nameof(BarcodeFormat));
            }
        }
        
        public int? BarcodeMinLength
        {
            get => barcodeMinLength;
            set
            {
                if (BarcodeMinLength == value)
                    return;

                barcodeMinLength = value;
                OnPropertyChanged<int?>(nameof(BarcodeMinLength));
            }
        }

        public int? BarcodeLength
        {
            get => barcodeLength;
            set
            {
                if (BarcodeLength == value)
                    return;

                barcodeLength = value;
                OnPropertyChanged<int?>(nameof(BarcodeLength));
            }
        }

        public int? BarcodeMaxLength
        {
            get => barcodeMaxLength;
            set
            {
                if (BarcodeMaxLength == value)
                    return;

                barcodeMaxLength = value;
                OnPropertyChanged<int?>(nameof(BarcodeMaxLength));
            }
        }

        public bool? IsOnlyNumeric
        {
            get => isOnlyNumeric;
            set
            {
                if (IsOnlyNumeric == value)
                    return;

                isOnlyNumeric = value;
                OnPropertyChanged<bool?>(nameof(IsOnlyNumeric));
            }
        }
    }
}
