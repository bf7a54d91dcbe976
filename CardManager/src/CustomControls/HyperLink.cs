/*
 * Turns a Button into a link-style control by making its border and background transparent. It
 * adds a bindable IsUnderlined flag, false by default, whose setter stores the value and raises a
 * change only when the value differs.
 */
using Xamarin.Forms;

namespace CardManager.CustomControls
{
    public class HyperLink : Button
    {
        public static readonly BindableProperty IsUnderlinedProperty =
            BindableProperty.Create(propertyName: "IsUnderlined", returnType: typeof(bool),
                declaringType: typeof(HyperLink), defaultValue: false);

        public bool IsUnderlined
        {
            get { return (bool)GetValue(IsUnderlinedProperty); }
            set { if (IsUnderlined != value) { SetValue(IsUnderlinedProperty, value); OnPropertyChanged(nameof(IsUnderlined)); } }
        }

        public HyperLink()
        {
            BorderColor = Color.Transparent;
            BackgroundColor = Color.Transparent;
        }
    }
}
