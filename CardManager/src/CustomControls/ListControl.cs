/*
 * A ListView that runs ItemClickCommand with the tapped item. It carries two row colours as
 * bindable properties, both Color.Default until set. The tap handler is attached once in the
 * constructor and reads the command at tap time, so a command bound later still works.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace CardManager.CustomControls
{
    /// <summary>
    /// A ListView that hands the tapped item to ItemClickCommand, with light and dark row colours.
    /// </summary>
    public class ListControl : ListView
    {
        public static readonly BindableProperty ItemClickCommandProperty =
            BindableProperty.Create(nameof(ItemClickCommand), typeof(ICommand), typeof(ListControl));

        public static readonly BindableProperty LightRowColorProperty =
            BindableProperty.Create(nameof(LightRowColor), typeof(Color), typeof(ListControl), Color.Default);

        public static readonly BindableProperty DarkRowColorProperty =
            BindableProperty.Create(nameof(DarkRowColor), typeof(Color), typeof(ListControl), Color.Default);

        public ICommand ItemClickCommand
        {
            get => (ICommand)GetValue(ItemClickCommandProperty);
            set => SetValue(ItemClickCommandProperty, value);
        }

        public Color LightRowColor
        {
            get => (Color)GetValue(LightRowColorProperty);
            set => SetValue(LightRowColorProperty, value);
        }

        public Color DarkRowColor
        {
            get => (Color)GetValue(DarkRowColorProperty);
            set => SetValue(DarkRowColorProperty, value);
        }

        public ListControl()
        {
            ItemTapped += (sender, e) =>
            {
                // A null item, a missing command or CanExecute returning false each skip Execute.
                // CanExecute and Execute both receive the tapped item.
                if (e.Item != null && ItemClickCommand?.CanExecute(e.Item) == true)
                    ItemClickCommand.Execute(e.Item);
            };
        }
    }
}
