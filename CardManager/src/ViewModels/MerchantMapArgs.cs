/*
 * Holds the navigation arguments for a merchant map, carrying the current card's merchant info
 * beside the DefaultArgs source and card.
 */
using CardManager.Models;

namespace CardManager.ViewModels
{
    public class MerchantMapArgs : DefaultArgs
    {
        public CardMerchantInfo CurrentCardMerchantInfo { get; set; }
        public MerchantMapArgs(SourceEnum sourcePage, CardModel currentCard, CardMerchantInfo currentCardMerchantInfo) : base(sourcePage, currentCard)
        {
            CurrentCardMerchantInfo = currentCardMerchantInfo;
        }
    }
}
