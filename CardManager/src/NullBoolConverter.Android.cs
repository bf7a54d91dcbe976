using System;
using System.Globalization;
using Xamarin.Forms;

namespace CardManager
{
	/// <summary>
	/// Null counts as false in both directions; bools pass through unchanged.
	/// </summary>
	public class NullBoolConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// if it is not initialized yet, then return false (invisible) by default till it is not initialized
			if (value == null)
			{
				return false;
			}

			return (bool)value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
			{
				return false;
			}

			return (bool)value;
		}
	}
}
