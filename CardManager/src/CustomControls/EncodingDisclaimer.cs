/*
 * Builds a tappable row that shows a yellow warning glyph beside an orange "Barcode May Not Scan"
 * label, and forwards taps on that row to a bindable command. The constructor creates both labels
 * and a tap recognizer, puts them in a horizontal stack and sets that stack as Content. The
 * recognizer is kept in a field so the finalizer can detach the Tapped handler.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace CardManager.CustomControls
{
    /// <summary>
    /// Display a message that the users barcode may not scan
    /// </summary>
    public class EncodingDisclaimer : ContentView
    {
        /// <summary>
        /// The command is bindable so it can be supplied from a binding; it defaults to null, and
        /// then taps do nothing.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
        propertyName: "Command",
        returnType: typeof(ICommand),
        declaringType: typeof(EncodingDisclaimer),
        defaultValue: null,
        defaultBindingMode: BindingMode.OneWay);

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set
            {
                // Assigning the same command again skips both the store and the change
                // notification.
                if (!Equals(Command, value))
                {
                    SetValue(CommandProperty, value);
                    OnPropertyChanged(nameof(Command));
                }
            }
        }

        public EncodingDisclaimer()
        {
            // This base size is shared by both labels; the glyph is drawn at 1.5 times it, so 21
            // against 14.
            double fontsize = 14;

            Label warning = new Label
            {
                Text = "⚠",
                TextColor = Color.FromHex("#FFFF00"),
                FontSize = fontsize * 1.5,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            Label description = new Label
            {
                Style = AppStyles.LabelPrimaryTruncate,
                Text = "Barcode May Not Scan",
                TextColor = Color.FromHex("#FFA500"),
                FontSize = fontsize,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            _gesture = new TapGestureRecognizer();
            _gesture.Tapped += Gesture_Tapped;

            // The negative bottom margin of 10 lets whatever follows this row overlap it by that
            // amount.
            StackLayout sl = new StackLayout
            {
                Margin = new Thickness(left: 5, top: 0, right: 0, bottom: -10),
                Padding = 5,
                Orientation = StackOrientation.Horizontal,
                Children = { warning, description }
            };

            sl.GestureRecognizers.Add(_gesture);

            Content = sl;

        }

        TapGestureRecognizer _gesture;

        void Gesture_Tapped(object sender, System.EventArgs e)
        {
            if (Command != null)
            {
                // The control itself is passed as the command parameter.
                Command.Execute(this);
            }
        }

        ~EncodingDisclaimer()
        {
            if (_gesture != null)
            {
                _gesture.Tapped -= Gesture_Tapped;
            }
        }
    }
}
