using System.Globalization;

namespace Music
{
    /// <summary>
    /// Text direction, region and language of the device; the parts that ask Android are in
    /// PlatformUtilities.Android.cs.
    /// </summary>
    public static partial class PlatformUtilities
    {
        private const char FirstStrongIsolate = '\u2068';
        private const char PopDirectionalIsolate = '\u2069';

        /// <summary>
        /// The value, formatted in the current culture, between Unicode isolate marks, so a name or number
        /// of the other writing direction keeps its own order inside a sentence.
        /// </summary>
        public static string UnicodeWrap(this object value, string format = null)
        {
            var text = value is IFormattable formattable ? formattable.ToString(format, CultureInfo.CurrentCulture) : value?.ToString();
            return FirstStrongIsolate + text + PopDirectionalIsolate;
        }

        public static string FormatUnicodeWrap(this string format, object value, string valueFormat = null)
        {
            return string.Format(CultureInfo.CurrentCulture, format, value.UnicodeWrap(valueFormat));
        }

        public static string JoinUnicodeWrap(this IEnumerable<string> values, string separator)
        {
            return string.Join(separator, values.Select(k => k.UnicodeWrap()));
        }

        public static bool IsRtl() => CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft;

        /// <summary>
        /// Empty when the current culture names no region.
        /// </summary>
        public static string GetTwoLetterCountryCode()
        {
            try
            {
                return new RegionInfo(CultureInfo.CurrentCulture.Name).TwoLetterISORegionName;
            }
            catch (ArgumentException)
            {
                return string.Empty;
            }
        }

        public static string GetTwoLetterLanguageCode() => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
    }
}
