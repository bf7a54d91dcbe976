using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CardManager.Security;
using Xamarin.Forms;

namespace CardManager.Extensions
{
    /// <summary>
    /// The app's navigation helpers (every page is opened through PopToOrCreateAsync) and the small
    /// extensions it calls on strings, decimals, tasks and streams.
    /// </summary>
    public static partial class AppExtensions
    {
        #region Navigation

        /// <summary>The navigation of the current Shell, else of the main page; null before a page is shown.</summary>
        static INavigation Navigation => Shell.Current?.Navigation ?? Application.Current?.MainPage?.Navigation;

        /// <summary>
        /// Goes back to the TPage already on the stack, else creates one and pushes it (modally when
        /// its Shell presentation mode says so). A query goes through Shell as "Route?query"; popToRoot
        /// empties the stack first; a DefaultArgs parameter is handed to the page's view model.
        /// </summary>
        public static async Task PopToOrCreateAsync<TPage>(bool useAnimation = true, string query = null, bool? popToRoot = null, object parameter = null) where TPage : Page, new()
        {
            var nav = Navigation;
            if (nav == null)
                return;

            var existing = nav.ModalStack.LastOrDefault(p => p is TPage) ?? nav.NavigationStack.LastOrDefault(p => p is TPage);
            if (existing != null)
            {
                while (nav.ModalStack.Count > 0 && nav.ModalStack.Last() != existing)
                    await nav.PopModalAsync(useAnimation);
                if (nav.NavigationStack.FirstOrDefault() == existing)
                    await nav.PopToRootAsync(useAnimation);
                else
                    while (nav.NavigationStack.Contains(existing) && nav.NavigationStack.Last() != existing)
                        await nav.PopAsync(useAnimation);
                SetPageArgs(existing, parameter);
                return;
            }

            if (popToRoot == true)
            {
                while (nav.ModalStack.Count > 0)
                    await nav.PopModalAsync(false);
                await nav.PopToRootAsync(false);
            }

            if (query != null && Shell.Current != null)
            {
                await Shell.Current.GoToAsync($"{typeof(TPage).Name}?{query}", useAnimation);
                return;
            }

            var page = new TPage();
            SetPageArgs(page, parameter);
            if ((Shell.GetPresentationMode(page) & PresentationMode.Modal) == PresentationMode.Modal)
                await nav.PushModalAsync(page, useAnimation);
            else
                await nav.PushAsync(page, useAnimation);
        }

        /// <summary>Hands a DefaultArgs parameter to the page's view model (AppExtensions.ViewModels.cs).</summary>
        static partial void SetPageArgs(Page page, object parameter);

        /// <summary>Closes the top modal page, if any.</summary>
        public static async Task PopModalAsync()
        {
            var nav = Navigation;
            if (nav?.ModalStack.Count > 0)
                await nav.PopModalAsync();
        }

        /// <summary>Closes the top page (the top modal page first); the root page stays.</summary>
        public static void PopPage()
        {
            var nav = Navigation;
            if (nav == null)
                return;
            if (nav.ModalStack.Count > 0)
                nav.PopModalAsync().Forget();
            else if (nav.NavigationStack.Count > 1)
                nav.PopAsync().Forget();
        }

        /// <summary>True when nothing is left to go back to: no modal page and only the root page.</summary>
        public static bool IsLastPage(this INavigation navigation) =>
            navigation == null || (navigation.ModalStack.Count == 0 && navigation.NavigationStack.Count <= 1);

        #endregion

        #region Platform and diagnostics

        /// <summary>Picks the value for the given Device.RuntimePlatform: iOS, Android, or other for any other platform.</summary>
        public static T SwitchPlatform<T>(this string runtimePlatform, T iOS, T android, T other) =>
            runtimePlatform == Device.iOS ? iOS : runtimePlatform == Device.Android ? android : other;

        public static void DebugIt(this string message) => Debug.WriteLine(message);

        /// <summary>Lets a task run on without being awaited; a failure is written to the debug output instead of being lost.</summary>
        public static void Forget(this Task task) =>
            task?.ContinueWith(t => t.Exception?.GetBaseException().ToString().DebugIt(), TaskContinuationOptions.OnlyOnFaulted);

        #endregion

        #region Files and streams

        /// <summary>Deletes every file directly in the folder; a missing folder is created empty.</summary>
        public static void DeleteFilesInPath(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
                return;
            }
            foreach (var file in Directory.GetFiles(path))
                File.Delete(file);
        }

        /// <summary>Moves a file, replacing the destination; a missing source does nothing.</summary>
        public static void MoveFile(this string sourcePath, string destinationPath)
        {
            if (!File.Exists(sourcePath))
                return;
            if (File.Exists(destinationPath))
                File.Delete(destinationPath);
            File.Move(sourcePath, destinationPath);
        }

        public static byte[] ToByteArray(this Stream stream)
        {
            if (stream == null)
                return null;
            if (stream.CanSeek)
                stream.Position = 0;
            using var memory = new MemoryStream();
            stream.CopyTo(memory);
            return memory.ToArray();
        }

        #endregion

        /// <summary>Text encrypted under the passphrase (Crypto), back in plain text.</summary>
        public static string DecryptString(string encrypted, string passPhrase)
        {
            using var crypto = new Crypto();
            return crypto.DecryptString(encrypted, passPhrase);
        }

        #region Numbers

        /// <summary>
        /// Reads a decimal written in either the invariant or the current culture ("12.50" or
        /// "12,50" in a comma culture); 0 for null, blank or unreadable values, so no null runs
        /// through a balance or a sum.
        /// </summary>
        public static decimal? ToSafeDecimalUniversalCulture(this object value) => ReadDecimal(value) ?? 0;

        static decimal? ReadDecimal(object value)
        {
            if (value is decimal d)
                return d;
            var text = value?.ToString()?.Trim();
            if (string.IsNullOrEmpty(text))
                return null;
            const NumberStyles styles = NumberStyles.Number | NumberStyles.AllowCurrencySymbol;
            // The invariant reading takes no group separators, so a comma culture's "12,50" is left
            // to the current culture.
            if (decimal.TryParse(text, styles & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var result)
                || decimal.TryParse(text, styles, CultureInfo.CurrentCulture, out result))
                return result;
            return null;
        }

        /// <summary>The value as a decimal written in the current culture; text that is no number comes back as it was.</summary>
        public static string ToSafeDecimalStringCurrentCulture(this object value) =>
            ReadDecimal(value)?.ToString(CultureInfo.CurrentCulture) ?? value?.ToString() ?? string.Empty;

        #endregion

        #region Card numbers

        public static bool IsOnlyNumeric(this string value) =>
            !string.IsNullOrEmpty(value) && value.All(char.IsDigit);

        /// <summary>The control characters a scanned text carries (GS1 separators and the like), in order.</summary>
        public static string GetControlCharacters(this string value) =>
            value == null ? string.Empty : new string(value.Where(char.IsControl).ToArray());

        /// <summary>
        /// The scanned or typed number without control characters and outer spaces; formats that can
        /// only hold digits (EAN, UPC, ITF) keep only their digits.
        /// </summary>
        public static string CleanBarcode(this string value, ZXing.BarcodeFormat barcodeFormat)
        {
            if (value == null)
                return null;
            var cleaned = new string(value.Where(c => !char.IsControl(c)).ToArray()).Trim();
            switch (barcodeFormat)
            {
                case ZXing.BarcodeFormat.EAN_8:
                case ZXing.BarcodeFormat.EAN_13:
                case ZXing.BarcodeFormat.UPC_A:
                case ZXing.BarcodeFormat.UPC_E:
                case ZXing.BarcodeFormat.UPC_EAN_EXTENSION:
                case ZXing.BarcodeFormat.ITF:
                    return new string(cleaned.Where(char.IsDigit).ToArray());
                default:
                    return cleaned;
            }
        }

        /// <summary>
        /// Expands a UPC-E number (6, 7 or 8 digits) to its 12-digit UPC-A form, computing the check
        /// digit when it is missing. Other text is returned unchanged.
        /// </summary>
        public static string ConvertUPCEtoUPCA(this string upce)
        {
            if (!upce.IsOnlyNumeric() || upce.Length < 6 || upce.Length > 8)
                return upce;
            var numberSystem = upce.Length == 6 ? '0' : upce[0];
            var d = upce.Length == 6 ? upce : upce.Substring(1, 6);
            string body;
            switch (d[5])
            {
                case '0':
                case '1':
                case '2':
                    body = d.Substring(0, 2) + d[5] + "0000" + d.Substring(2, 3);
                    break;
                case '3':
                    body = d.Substring(0, 3) + "00000" + d.Substring(3, 2);
                    break;
                case '4':
                    body = d.Substring(0, 4) + "00000" + d[4];
                    break;
                default:
                    body = d.Substring(0, 5) + "0000" + d[5];
                    break;
            }
            var upca = numberSystem + body;
            if (upce.Length == 8)
                return upca + upce[7];
            var sum = 0;
            for (var i = 0; i < 11; i++)
                sum += (upca[i] - '0') * (i % 2 == 0 ? 3 : 1);
            return upca + (char)('0' + (10 - sum % 10) % 10);
        }

        /// <summary>The last four characters behind a mask, e.g. "•••• 6789"; short numbers stay as they are.</summary>
        public static string TruncateCardNumber(this string cardNumber)
        {
            if (string.IsNullOrWhiteSpace(cardNumber))
                return cardNumber;
            var trimmed = cardNumber.Trim();
            return trimmed.Length <= 4 ? trimmed : "•••• " + trimmed.Substring(trimmed.Length - 4);
        }

        #endregion
    }
}
