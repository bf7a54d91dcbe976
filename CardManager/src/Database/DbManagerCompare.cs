using System.Collections.Generic;
using System.Linq;
using CardManager.Database.Base;
using CardManager.Models;

namespace CardManager.Database
{
    public partial class DbManager : DbBase
    {
        /// <summary>
        /// True when the list holds a card type with the model's guid; that entry comes back as a
        /// copy, or null when there is none.
        /// </summary>
        public bool CompareCardTypesHaveSameGuid(CardTypeModel model, List<CardTypeModel> list, out CardTypeModel modelCloned)
        {
            modelCloned = list?.FirstOrDefault(x => x.CardTypeGuid == model.CardTypeGuid)?.CloneCardType();
            return modelCloned != null;
        }

        /// <summary>
        /// True when the list holds merchant info with the model's guid; that entry comes back as a
        /// copy, or null when there is none.
        /// </summary>
        public bool CompareCardsMerchInfoHaveSameGuid(CardMerchantInfo model, List<CardMerchantInfo> list, out CardMerchantInfo modelCloned)
        {
            modelCloned = list?.FirstOrDefault(x => x.CardMerchantInfoGuid == model.CardMerchantInfoGuid)?.Clone();
            return modelCloned != null;
        }
    }
}
