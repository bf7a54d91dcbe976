/*
 * Pairs a nullable merchant id with a nullable merchant group id, and each setter calls
 * OnPropertyChanged only when its value changes.
 */
using CardManager.Models.Base;

namespace CardManager.Models
{
    public class MerchanIdGroupId: CardManager.Models.Base.BaseModel
    {
        /// <summary>
        /// Both are nullable, so a row may carry a merchant with no group or a group with no
        /// merchant.
        /// </summary>
        int? merchantId;
        int? merchantGroupId;

        public int? MerchantId
        {
            get => merchantId;
            set
            {
                if (merchantId == value)
                    return;

                merchantId = value;
                OnPropertyChanged<int?>(nameof(MerchantId));
            }
        }
        public int? MerchantGroupId
        {
            get => merchantGroupId;
            set
            {
                if (merchantGroupId == value)
                    return;

                merchantGroupId = value;
                OnPropertyChanged<int?>(nameof(MerchantGroupId));
            }
        }
    }
}
