/*
 * Bundles the card list, the merchant-info list and the card-type list into one notifying model;
 * each list property raises a change only when a different list is assigned.
 */
using System.Collections.Generic;
using CardManager.Models.Base;

namespace CardManager.Models
{
    public class CardDataGroup : BaseModel
    {
        List<CardModel> _cardModel;
        public List<CardModel> CardModels
        {
            get => _cardModel;
            set
            {
                // Lists don't override Equals, so this compares references: assigning the same
                // list after adding to it raises nothing, while a new list with equal contents
                // does raise.
                if (Equals(CardModels, value))
                    return;
                _cardModel = value;
                OnPropertyChanged<List<CardModel>>(nameof(CardModels));
            }
        }

        List<CardMerchantInfo> _cardsMerchantInfo;
        public List<CardMerchantInfo> CardsMerchantInfo
        {
            get => _cardsMerchantInfo;
            set
            {
                if (Equals(CardsMerchantInfo, value))
                    return;
                _cardsMerchantInfo = value;
                OnPropertyChanged<List<CardMerchantInfo>>(nameof(CardsMerchantInfo));
            }
        }

        List<CardTypeModel> _cardTypes;
        public List<CardTypeModel> CardTypes
        {
            get => _cardTypes;
            set
            {
                if (Equals(CardTypes, value))
                    return;
                _cardTypes = value;
                OnPropertyChanged<List<CardTypeModel>>(nameof(CardTypes));
            }
        }
    }
}
