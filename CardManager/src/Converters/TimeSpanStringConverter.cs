using System;
using System.Globalization;
using Xamarin.Forms;

namespace CardManager.Converters
{
    /// <summary>
    /// A pass field's text value shown as a time: binding alone can turn text into a date, not
    /// into a TimeSpan or back. Text that is no time shows as no time.
    /// </summary>
    public class TimeSpanStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            TimeSpan.TryParse(value as string, CultureInfo.InvariantCulture, out var time) ? time : (TimeSpan?)null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            ((TimeSpan?)value)?.ToString();
    }
}
