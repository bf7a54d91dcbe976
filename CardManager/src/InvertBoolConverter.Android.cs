using System;
using System.Globalization;
using Xamarin.Forms;

namespace CardManager
{
	public class InvertBoolConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// if it is not initialized yet, then return false (invisible) by default till it is not initialized
			if (value == null)
			{
				return false;
			}

			// A non-bool value makes the cast throw.
			return !(bool)value;
		}

		/// <summary>
		/// This has no null guard, unlike Convert, so null throws here.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return !(bool)value;
		}
	}
}
