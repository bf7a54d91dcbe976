/*
 * Picks a card's display template: a card whose number is null, empty or only whitespace gets
 * NoBarcodeTemplate, and any other card gets BarcodeTemplate.
 */
using Xamarin.Forms;

namespace CardManager.Views.Cards.DisplayPages
{
    public class DisplayCardDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate BarcodeTemplate { get; set; }

        public DataTemplate NoBarcodeTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Every bound item must be a CardModel, since this cast throws InvalidCastException
            // for any other type.
            if (string.IsNullOrWhiteSpace(((CardManager.Models.CardModel)item).CardNumber))
            {
                return NoBarcodeTemplate;
            }
            return BarcodeTemplate;
        }
    }
}
