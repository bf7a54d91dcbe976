/*
 * Extension helpers that turn loosely typed values into concrete ones without throwing on bad
 * input. A parse failure gives the type's default (0, false, the default Guid or DateTime) or
 * null, and date strings are rebuilt through a chain of parse, local offset and ToString. The file
 * also copies same-named properties between objects by reflection, raises dates below a fixed
 * floor, adds fixed offsets to dates and supplies a null-tolerant string Contains that takes a
 * comparison type.
 */
using System;
using System.Reflection;

namespace Cm.Common
{
    public static class Extensions
    {
        /// <summary>
        /// Properties are matched by name only: each readable, non-indexed property of source is
        /// written to the target property of that name if it exists and is writable. A type
        /// mismatch makes SetValue throw, a null target throws at GetType, and a null source
        /// returns null without touching target.
        /// </summary>
        public static object CopyAll(this object source, object target)
        {
            if (source == null) return null;
            var type = target.GetType();
            foreach (var sourcePropertyInfo in source.GetType().GetRuntimeProperties())
            {
                if (!sourcePropertyInfo.CanRead || sourcePropertyInfo.GetIndexParameters().Length != 0) continue;
                var targetPropertyInfo = type.GetRuntimeProperty(sourcePropertyInfo.Name);
                if (targetPropertyInfo != null && targetPropertyInfo.CanWrite)
                    targetPropertyInfo.SetValue(target, sourcePropertyInfo.GetValue(source, null), null);
            }

            return target;
        }

        public static DateTime AddMonthAnd5Time(this DateTime dateTime)
        {
            // Months are added before days: from the 31st of a 31-day month, AddMonths clamps to
            // the next month's last day, and the five days are added to that.
            return dateTime.AddMonths(1).AddDays(5);
        }

        public static DateTime AddYearAnd5Time(this DateTime dateTime)
        {
            return dateTime.AddYears(1).AddDays(5);
        }

        //Below is workaround  common approach for return the minimum value of System.DateTime
        public static DateTime SetMinimumDateTime(this DateTime? dateTime)
        {
            // Values below this floor are raised to it, so year 1700 becomes 1753-01-01. A null
            // input skips the clamp because a lifted comparison with null is false.
            var minDate = new DateTime(1753, 1, 1);
            if (dateTime < minDate)
                dateTime = minDate;
            return Convert.ToDateTime(dateTime);
        }

        //Below is workaround  common approach for return the If the entered date is less than System.DateTime min value
        public static bool LessThanMinimumDate(this DateTime dateTime)
        {
            var minDate = new DateTime(1753, 1, 1);
            if (dateTime < minDate)
                return true;
            return false;
        }

        public static int StringToInt(this string str)
        {
            // TryParse leaves 0 on failure, so null, empty text, "12a" and values that overflow
            // all give 0.
            int.TryParse(str, out var num);
            return num;
        }

        public static long StringToLong(this string str)
        {
            long.TryParse(str, out var num);
            return num;
        }

        public static bool StringToBool(this string str)
        {
            bool.TryParse(str, out var val);
            return val;
        }

        public static string ToSafeDateTimeOffsetString(this string dateTimeString)
        {
            try
            {
                if (dateTimeString == null) return null;

                // Null is the only input rejected up front. Text that doesn't parse becomes the
                // default DateTime first, and any exception later in the chain gives null.
                return dateTimeString.ToSafeDateTime().ToSafeDateTimeOffset().ToSafeString();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static DateTimeOffset? ToSafeDateTimeOffset(this object obj)
        {
            try
            {
                if (obj == null)
                    return null;
                // The cast needs a boxed DateTime; any other type throws, and the exception is
                // caught, returning null.
                return ToDateTimeOffset((DateTime)obj);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static DateTimeOffset ToDateTimeOffset(DateTime dateTime)
        {
            // Because the value is marked Local, the implicit conversion below takes the local
            // time zone's offset for this date.
            dateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Local);
            return dateTime;
        }

        public static string ToSafeString(this object obj)
        {
            return obj != null ? obj.ToString() : string.Empty;
        }

        public static string ToSafeStringCurrentCulture(this object obj)
        {
            return obj == null
                ? string.Empty
                : obj.ToString().ToString(System.Globalization.CultureInfo.CurrentCulture);
        }

        public static Guid ToSafeGuid(this object obj)
        {
            if (obj == null)
                return new Guid();

            // Unparseable text leaves the default Guid, the same result as a null input.
            Guid.TryParse(obj.ToString(), out Guid guid);
            return guid;
        }

        public static bool? ToSafeNullableBool(this object obj)
        {
            if (obj == null)
                return null;

            if (bool.TryParse(obj.ToString(), out bool val))
                return val;
            return null;
        }

        public static int ToSafeInt(this object obj)
        {
            if (obj == null)
                return 0;

            int.TryParse(obj.ToString(), out int val);
            return val;
        }

        public static long ToSafeLong(this object obj)
        {
            if (obj == null)
                return 0;

            long.TryParse(obj.ToString(), out long val);
            return val;
        }

        public static decimal ToSafeDecimal(this object obj)
        {
            if (obj == null)
                return 0;

            decimal.TryParse(obj.ToString(), out decimal val);
            return val;
        }

        public static DateTime ToSafeDateTime(this object obj)
        {
            if (obj == null)
                return new DateTime();

            DateTime.TryParse(obj.ToString(), out DateTime val);
            return val;
        }

        public static byte[] ToSafeByteArray(this object obj)
        {
            if (obj == null)
                return null;
            string s = (string)obj;
            // Empty text, a length that isn't a multiple of four, or any space, tab or line break
            // returns null before decoding; for example, "abc" fails the length check. The cast
            // above requires the argument to be a string.
            if (string.IsNullOrEmpty(s) ||
                s.Length % 4 != 0 ||
                s.Contains(' ') ||
                s.Contains('\t') ||
                s.Contains('\r') ||
                s.Contains('\n'))
                return null;

            try
            {
                return Convert.FromBase64String(s);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool Contains(this string source, string value, StringComparison comparisonType)
        {
            // A null source makes the lifted comparison false instead of throwing.
            return source?.IndexOf(value, comparisonType) >= 0;
        }
    }
}
