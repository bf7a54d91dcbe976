/*
 * Pins down the Cm.Common conversion, date, copy and string helpers and the CardServices lookups
 * as plain unit tests, with no app start. Each assertion fixes what a helper returns for one
 * sample input, including unreadable text, null and values out of range. The last test reads every
 * string property of AppResources by reflection.
 */
using System;
using System.Globalization;
using CardManager.Standard.Resx;
using Cm.Common;
using Xunit;

namespace CardManager.Tests
{
    // The Cm.Common conversions and string helpers the jobs rest on, and the neutral strings.
    public class CommonRulesTests
    {
        [Fact]
        public void SafeConversionsFallBackInsteadOfThrowing()
        {
            // Unparsable text gives 0 instead of throwing, and so does a number too large for
            // long.
            Assert.Equal(0, "abc".StringToInt());
            Assert.Equal(42, "42".StringToInt());
            Assert.Equal(0, ((object)null).ToSafeInt());
            Assert.Equal(0L, "9999999999999999999999".ToSafeLong());
            Assert.Equal(string.Empty, ((object)null).ToSafeString());
            Assert.Equal(Guid.Empty, "not a guid".ToSafeGuid());
            Assert.Null("yes".ToSafeNullableBool());
            // Whitespace around TRUE is accepted. "yes" is neither true nor false: the nullable
            // form gives null and StringToBool gives false.
            Assert.True(" TRUE ".ToSafeNullableBool());
            Assert.False("yes".StringToBool());
        }

        [Fact]
        public void Base64IsRejectedWithWhitespaceOrBadLength()
        {
            // "AQID" decodes to 1, 2, 3. A length that is not a multiple of four, a space inside
            // the text, empty text or characters outside base64 each give null.
            Assert.Equal(new byte[] { 1, 2, 3 }, "AQID".ToSafeByteArray());
            Assert.Null("AQI".ToSafeByteArray());
            Assert.Null("AQ D".ToSafeByteArray());
            Assert.Null("".ToSafeByteArray());
            Assert.Null("!!!!".ToSafeByteArray());
        }

        [Fact]
        public void DateHelpersClampAndAddMonthFirst()
        {
            // From 31 Jan 2023 a month on clamps to 28 Feb, and five days after that is 5 Mar.
            Assert.Equal(new DateTime(2023, 3, 5), new DateTime(2023, 1, 31).AddMonthAnd5Time());
            // Dates before 1 Jan 1753 are raised to it, while null gives DateTime.MinValue.
            Assert.Equal(new DateTime(1753, 1, 1), ((DateTime?)new DateTime(1600, 1, 1)).SetMinimumDateTime());
            Assert.Equal(DateTime.MinValue, ((DateTime?)null).SetMinimumDateTime());
            Assert.True(new DateTime(1700, 1, 1).LessThanMinimumDate());
            // A string is not accepted as a DateTimeOffset and gives null.
            Assert.Null(((object)"2024-01-01").ToSafeDateTimeOffset());
        }

        [Fact]
        public void CopyAllCopiesReadableToWritableProperties()
        {
            var target = new Holder();
            // The target itself is returned. Other has no matching property on Holder and is
            // skipped, and a null source gives null.
            Assert.Same(target, new { Name = "a", Count = 3, Other = 1 }.CopyAll(target));
            Assert.Equal("a", target.Name);
            Assert.Equal(3, target.Count);
            Assert.Null(((object)null).CopyAll(target));
        }

        [Fact]
        public void ContainsIgnoresCaseAndIsFalseForNull()
        {
            Assert.True("Target Express".Contains("target", StringComparison.CurrentCultureIgnoreCase));
            // Called in static form so a null string can be passed, which gives false.
            Assert.False(Cm.Common.Extensions.Contains(null, "x", StringComparison.Ordinal));
        }

        [Fact]
        public void PinPlaceholderDependsOnMerchantAndCardType()
        {
            var saved = CultureInfo.CurrentUICulture;
            // The invariant UI culture makes AppResources return the neutral strings the
            // placeholder is compared against.
            CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
            try
            {
                // The placeholder depends on both inputs: this merchant with type 0 gets
                // AccessNumber, while the shorter merchant name with type 1, or another merchant
                // with type 0, gets Pin.
                Assert.Equal(AppResources.AccessNumber, CardServices.GetPinPlaceholder("CVS Pharmacy 12", 0, "en"));
                Assert.Equal(AppResources.Pin, CardServices.GetPinPlaceholder("CVS Pharmacy", 1, "en"));
                Assert.Equal(AppResources.Pin, CardServices.GetPinPlaceholder("Grocer", 0, "en"));
                Assert.Equal("#990000", CardServices.GetCardTypeColor(CardServices.Category.Loyalty));
                // An undefined category such as 99 gets a default colour instead of an error.
                Assert.Equal("#008000", CardServices.GetCardTypeColor((CardServices.Category)99));
            }
            finally { CultureInfo.CurrentUICulture = saved; }
        }

        [Fact]
        public void NeutralStringsComeFromTheResx()
        {
            Assert.False(string.IsNullOrEmpty(AppResources.Activate));
            // Every public string property must be non-empty, and the property name is given as
            // the failure message.
            foreach (var p in typeof(AppResources).GetProperties())
                if (p.PropertyType == typeof(string))
                    Assert.False(string.IsNullOrEmpty((string)p.GetValue(null)), p.Name);
        }

        /// <summary>
        /// Target for CopyAll, with only Name and Count as writable properties.
        /// </summary>
        private class Holder
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }
    }
}
