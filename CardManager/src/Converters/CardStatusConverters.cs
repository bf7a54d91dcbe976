using System;
using System.Globalization;
using Xamarin.Forms;

namespace CardManager.Converters
{
    /// <summary>
    /// Text colour from a card's IsCompleted: an archived card is gray; an active one takes the
    /// Color given as parameter, else the theme's textColorPrimary.
    /// </summary>
    public class CardStatusToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is true)
                return Color.Gray;
            if (parameter is Color color)
                return color;
            return Application.Current?.Resources.TryGetValue("textColorPrimary", out var primary) == true ? primary : Color.Default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>An archived card's texts are struck through.</summary>
    public class CardStatusToStrikeThroughConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is true ? TextDecorations.Strikethrough : TextDecorations.None;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
