/*
 * Exposes a bindable command on a Xamarin.Forms view and runs it with the card whose tap gesture
 * fired, passing the gesture's parameter through as a CardModel.
 */
using System;
using System.Windows.Input;
using CardManager.Models;
using Xamarin.Forms;

namespace CardManager.Views.Cards
{
    public partial class OtherCardsExpander
    {
        public static readonly BindableProperty TapCardCommandProperty = BindableProperty.Create(nameof(TapCardCommand), typeof(ICommand), typeof(OtherCardsExpander), null, BindingMode.OneWay, null, OnTapCommandPropertyChanged);

        public ICommand TapCardCommand
        {
            get => (ICommand)GetValue(TapCardCommandProperty);
            set
            {
                // The property-changed callback assigns the same value back through this setter,
                // so this early return ends that round trip.
                if (Equals(TapCardCommand, value))
                    return;

                SetValue(TapCardCommandProperty, value);
                OnPropertyChanged(nameof(TapCardCommand));
            }
        }

        static void OnTapCommandPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A null new value fails the pattern match, so nothing is reassigned.
            if (bindable is OtherCardsExpander view &&
                newValue is ICommand tapCommand)
                view.TapCardCommand = tapCommand;
        }

        public OtherCardsExpander()
        {
            InitializeComponent();
        }

        void OnCardTapped(object sender, EventArgs args)
        {
            // The cast requires TappedEventArgs; a parameter that is not a CardModel becomes null
            // and is still passed on.
            var card = ((TappedEventArgs)args).Parameter as CardModel;
            // Does nothing when no command is bound.
            TapCardCommand?.Execute(card);
        }
    }
}
