using System.Windows.Input;
using CardManager.Models;
using Xamarin.Forms;

namespace CardManager.Views.Cards.DisplayPages.Controls
{
    /// <summary>
    /// One card of the card list: the card's detail row, bound to DisplayCard; a tap runs
    /// TapCommand with the card as the list's ItemTappedEventArgs, as a tap on the list item does.
    /// </summary>
    public class CardLayoutControl : ContentView
    {
        public static readonly BindableProperty DisplayCardProperty = BindableProperty.Create(nameof(DisplayCard), typeof(CardModel), typeof(CardLayoutControl), null,
            propertyChanged: (b, o, n) => ((CardLayoutControl)b).Content.BindingContext = n);

        public static readonly BindableProperty TapCommandProperty = BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(CardLayoutControl), null);

        public CardModel DisplayCard
        {
            get => (CardModel)GetValue(DisplayCardProperty);
            set => SetValue(DisplayCardProperty, value);
        }

        public ICommand TapCommand
        {
            get => (ICommand)GetValue(TapCommandProperty);
            set => SetValue(TapCommandProperty, value);
        }

        public CardLayoutControl()
        {
            Content = new CardDetailView();
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    var args = new Syncfusion.ListView.XForms.ItemTappedEventArgs(DisplayCard);
                    if (TapCommand?.CanExecute(args) == true) TapCommand.Execute(args);
                })
            });
        }
    }
}
