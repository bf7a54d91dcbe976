namespace CardManager.Extensions
{
    public static partial class AppExtensions
    {
        /// <summary>
        /// The last four characters behind a mask ("****1234"); a number of four or fewer
        /// characters is shown whole.
        /// </summary>
        public static string TruncateCardNumber(this string cardNumber)
        {
            if (string.IsNullOrWhiteSpace(cardNumber) || cardNumber.Length <= 4)
                return cardNumber;
            return "****" + cardNumber.Substring(cardNumber.Length - 4);
        }
    }
}
