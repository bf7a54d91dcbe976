/*
 * Turns a bound bool into layout options for a view: FillAndExpand for true, Start otherwise.
 * Binding is one-way only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CardManager.Converters
{
    /// <summary>True fills and expands, false keeps to the start.</summary>
    public class BoolLayoutConverter : IValueConverter
    {
        /// <summary>
        /// Only a boxed true matches, so null or the text "True" falls to Start.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is true ? LayoutOptions.FillAndExpand : LayoutOptions.Start;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
