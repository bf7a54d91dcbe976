/*
 * Turns LogoSource text into an ImageSource by trying, in order, a web address, a file name, then
 * base64 bytes. Blank or unreadable text gives null, so no image shows.
 */
using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace CardManager.Converters
{
    /// <summary>
    /// A card's LogoSource text: a web address, an image file name, or base64 image bytes.
    /// </summary>
    public class StringByteArrayToImageSource : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            if (string.IsNullOrWhiteSpace(text))
                return null;
            if (text.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                return ImageSource.FromUri(new Uri(text));
            if (text.EndsWith(".png", StringComparison.OrdinalIgnoreCase) || text.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase))
                return ImageSource.FromFile(text);
            try
            {
                // Any other text is read as base64. Each call of the stream factory opens a new
                // stream over the same decoded bytes.
                var bytes = System.Convert.FromBase64String(text);
                return ImageSource.FromStream(() => new MemoryStream(bytes));
            }
            catch (FormatException)
            {
                // Text that is not base64 gives no image instead of throwing into the binding.
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
