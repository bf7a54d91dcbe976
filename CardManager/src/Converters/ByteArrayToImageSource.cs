using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace CardManager.Converters
{
    /// <summary>
    /// Shows image bytes (a card photo or logo); null or empty bytes give no image.
    /// </summary>
    public class ByteArrayToImageSource : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is byte[] bytes) || bytes.Length == 0)
                return null;
            return ImageSource.FromStream(() => new MemoryStream(bytes));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
