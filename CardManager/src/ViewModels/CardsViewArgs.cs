/*
 * Holds the navigation arguments for a cards view, adding an integer card-type filter to the
 * DefaultArgs source and card.
 */
using CardManager.Models;

namespace CardManager.ViewModels
{
    public class CardsViewArgs : DefaultArgs
    {
        public int CardTypeFilter { get; set; }

        public CardsViewArgs(SourceEnum sourcePage, int cardTypeFilter, CardModel currentCard = null) : base(sourcePage, currentCard)
        {
            CardTypeFilter = cardTypeFilter;
        }
    }
}
