using CardManager.Models.Base;
using System;

namespace CardManager.Models
{
    /// <summary>
    /// Holds the default Urls to the bet known Qr Code checkers for various cards
    /// Lookup Keys
    /// K1: CardTypeId
    /// K2: MerchantGroupId
    /// If a key is null that means it Not Applicable
    /// Examples: In DB [MerchantGroupId] here would be null for CarryIns as a CarryIns has no Merchant
    /// Additionally a CarryIns CardType may support EITHER the DTL Url or the BARCODE Price Url, but not both.
    /// 
    /// </summary>
    public class CardUrlsModel: BaseModel
    {
        /// <summary>
        /// CardUrlsId is the only non-nullable field here. Both lookup keys and UrlTypeId may each
        /// be null.
        /// </summary>
        int cardUrlsId;
        int? merchantGroupId;
        int? cardTypeId;
        int? urlTypeId;
        string urlString;

        public int CardUrlsId
        {
            get => cardUrlsId;
            set
            {
                if (cardUrlsId == value)
                    return;

                cardUrlsId = value;
                OnPropertyChanged<int>(nameof(CardUrlsId));
            }
        }
        /// <summary>
        /// Key #1 of 2 for Card Urls
        /// Merchants may br grouped into logical groups.
        /// The reason is to reduce the number of urls we need to create by a large factor.
        /// We group merchants based on their state up to 12,000 merchants often [on average] can be represented
        /// in fewer than 30 groups.
        /// </summary>
        public int? MerchantGroupId
        {
            get => merchantGroupId;
            set
            {
                // Two null keys compare as equal with ==, so clearing a key that is already null
                // raises no notification.
                if (merchantGroupId == value)
                    return;

                merchantGroupId = value;
                OnPropertyChanged<int?>(nameof(MerchantGroupId));
            }
        }
        /// <summary>
        /// Key #2 of 2 for Card Urls
        /// When the Parent object [Card] CardTypeId.Type = 7 [CarryIns] there is no MerchantId 
        /// Now use the Url Type [7]Barcode Image to search for the required Barcode Url to paste all after the text until the Barcode String (BarcodeString)
        /// Presumably there's a lot of alpha-numeric characters to start with in mist scenarios, and htose too should be included.
        /// </summary>
        public int? CardTypeId
        {
            get => cardTypeId;
            set
            {
                if (cardTypeId == value)
                    return;

                cardTypeId = value;
                OnPropertyChanged<int?>(nameof(CardTypeId));
            }
        }

        /// <summary>
        /// The one-url-type rule in the class summary is not enforced by this model.
        /// </summary>
        public int? UrlTypeId
        {
            get => urlTypeId;
            set
            {
                if (urlTypeId == value)
                    return;

                urlTypeId = value;
                OnPropertyChanged<int?>(nameof(UrlTypeId));
            }
        }

        public string UrlString
        {
            get => urlString;
            set
            {
                // Compared with the current culture, so a string the culture treats as equal is
                // not stored again.
                if (string.Equals(urlString, value, StringComparison.CurrentCulture))
                    return;

                urlString = value;
                OnPropertyChanged<string>(nameof(UrlString));
            }
        }
    }
}
