/*
 * Pairs a card type with a text outcome of updating it.
 */
using CardManager.Models.Base;

namespace CardManager.Models
{
    public class CardTypeUpdateResult
    {
        public CardTypeModel CardType { get; set; }
        public string UpdateResult { get; set; }
    }
}
