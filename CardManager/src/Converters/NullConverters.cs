/*
 * Four one-way converters turn a bound value into a bool for IsVisible. Two test the value for
 * null, and two test text for null, empty or whitespace. Each pair is an exact inverse, and
 * ConvertBack throws in all of them.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CardManager.Converters
{
    /// <summary>Visible when the value is null.</summary>
    public class NullVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value == null;
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>Hidden when the value is null.</summary>
    public class NullInvisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value != null;
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>Visible when the text is null or blank.</summary>
    public class StringNullVisibleConverter : IValueConverter
    {
        /// <summary>
        /// A value that is not a string reads as null here, so a bound number counts as blank and
        /// gives true; "  " also gives true.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => string.IsNullOrWhiteSpace(value as string);
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>Hidden when the text is null or blank.</summary>
    public class StringNullInVisibleConverter : IValueConverter
    {
        /// <summary>
        /// The inverse of the converter above: "  " or null gives false, and "A1" gives true.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !string.IsNullOrWhiteSpace(value as string);
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
