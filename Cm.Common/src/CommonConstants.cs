/*
 * Two-letter culture codes for German, French, Spanish, English and Russian, held as compile-time
 * string constants.
 */
namespace Cm.Common
{
    public class CommonConstants
    {
        public const string GermanCode = "de";
        public const string FrenchCode = "fr";
        public const string SpanishCode = "es";
        public const string EnglishCode = "en";
        public const string RussianCode = "ru";
    }
}
