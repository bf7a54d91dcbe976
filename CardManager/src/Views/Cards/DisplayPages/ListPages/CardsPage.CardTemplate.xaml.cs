/*
 * Supplies the cards page with a two-way integer filter property and a list row template that
 * stacks a card detail view over a separator bar.
 */
using CardManager.Views.Cards.DisplayPages.Controls;
using CardManager.CustomControls;
using Xamarin.Forms;
using CardManager.Views.Cards.ListPages.Base;

namespace CardManager.Views.Cards.DisplayPages.ListPages
{
    public partial class CardsPage : CardsPageBase
    {
        public static readonly BindableProperty CardsFilterProperty = BindableProperty.Create("CardsFilter", typeof(int), typeof(CardsPage), defaultBindingMode: BindingMode.TwoWay);

        private static DataTemplate CreateCardTemplate()
        {
            // The factory lambda builds fresh views for each cell, so rows share no view
            // instances.
            return new DataTemplate(() =>
            {
                return new ViewCell()
                { View = new StackLayout { Children = { new CardDetailView(), new SeparatorBar() }, Spacing = 5 }};
            });
        }
    }
}
