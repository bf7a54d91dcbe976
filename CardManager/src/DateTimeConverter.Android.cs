/*
 * Converts a DateTime to a short-date string for display, dropping the time of day. It parses text
 * back to a DateTime, and any other input is passed through unchanged.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CardManager
{
	public class DateTimeConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is DateTime)
			{
				DateTime date = (DateTime)value;
				date = date.Date;
				// The "d" format follows the current thread culture, not the culture argument.
				return date.ToString("d");
			}
			else
			{
				return value;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			DateTime date;
			if (DateTime.TryParse(value as string, out date))
			{
				return date;
			}
			else
			{
				return value;
			}
		}
	}
}
