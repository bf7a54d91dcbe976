/*
 * Holds generated pass bytes with merchant location text and flags saying whether locations were
 * found or updated.
 */
using CardManager.Models.Base;

namespace CardManager.Models
{
    public class PassResponseModel
    {
        public byte[] GeneratedPass { get; set; }

        public string MerchantLocations { get; set; }

        public bool MerchantLocationsUpdated { get; set; }

        public bool MerchantLocationsFound { get; set; }
    }
}
