/*
 * Maps card categories to display values: a PIN-field label chosen from the merchant name and card
 * type, and a hex color per category. Labels come from the shared resource set, sometimes looked
 * up in an explicitly requested culture. The enums also supply the integer codes that callers
 * compare against.
 */
using System;

using CardManager.Standard.Resx;

using Newtonsoft.Json;

namespace Cm.Common {
    public class CardServices {
        /// <summary>
        /// Gift's value 0 is what GetPinPlaceholder compares its int card type id against, and None
        /// is -1, outside the non-negative values.
        /// </summary>
        public enum Category {
            Gift = 0,
            Loyalty = 1,
            Membership = 2,
            All = 3,
            Selected = 4,
            Template = 5,
            None = -1
        }

        public static string GetPinPlaceholder(string merchant, int cardTypeId, string cultureCode)
        {
            // Only gift cards with a non-null merchant get a merchant-specific label, and every
            // other case falls through to the default Pin resource.
            if (merchant != null && cardTypeId == (int)Category.Gift)
            {
                // Checks run in order and match a case-insensitive substring, so any merchant name
                // containing one of these words matches, and the first hit wins over the later
                // branches.
                if (merchant.Contains("Target", StringComparison.CurrentCultureIgnoreCase) ||
                    merchant?.Contains("CVS Pharmacy", StringComparison.CurrentCultureIgnoreCase) == true ||
                    merchant?.Contains("Nordstrom", StringComparison.CurrentCultureIgnoreCase) == true)
                {
                    return AppResources.AccessNumber;
                }

                if (merchant?.Contains("Cabela's", StringComparison.CurrentCultureIgnoreCase) == true)
                {
                    // Unlike the access-number branch, these lookups use cultureCode, which must
                    // be a valid culture name or the CultureInfo constructor throws.
                    return AppResources.ResourceManager.GetString("CardCode",
                        new System.Globalization.CultureInfo(cultureCode));
                }

                return AppResources.ResourceManager.GetString("Pin",
                    new System.Globalization.CultureInfo(cultureCode));
            }

            return AppResources.Pin;
        }

        public static string GetCardTypeColor(Category cardType)
        {
            switch (cardType)
            {
                case Category.Gift:
                    return "#f0f4f7";
                case Category.Loyalty:
                    return "#990000";
                case Category.Membership:
                    return "#99cc99";
                // All, Selected, Template, None and any unnamed value share this color.
                default:
                    return "#008000";
            }
        }

        public enum PassType {
            Unknown = 0,
            StoreCardOriginal = 1,
            StoreCard = 2,
            Coupon = 3,
            BoardingPass = 4,
            EventTicket = 5,
            Generic = 6,
            Template = 7,
            AppleMemberCard = 8
        }
    }
}
