/*
 * Converts an int to text for display and text back to an int. Null shows as "0", and empty or
 * unparseable text, such as "12a", becomes 0.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CardManager
{
	public class IntConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
			{
				return "0";
			}

			// Any non-null value must be a boxed int, because the cast is direct.
			return ((int)value).ToString();
		}


		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var strVal = value as string;

			if (string.IsNullOrEmpty(strVal))
			{
				strVal = "0";
			}

			int intVal;
			if (int.TryParse(strVal, out intVal))
			{
				return intVal;
			}

			return 0;
		}
	}
}
