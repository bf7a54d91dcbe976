/*
 * Carries URL rows and merchant-to-group pairs together, linked by their shared MerchantGroupId
 * values.
 */
using System.Collections.Generic;

namespace CardManager.Models
{
    public class MerchantGroupCardUrls
    {
        public IEnumerable<CardUrlsModel> CardUrls { get; set; }
        public IEnumerable<MerchanIdGroupId> MerchanIdGroupIds { get; set; }
    }
}
