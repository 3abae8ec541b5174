/*
 * Parses durations and dates from feed and API text, and turns dates and durations into display
 * strings. The parsers do not throw for unparsable text: they log a ParseError event and return
 * zero or the current time. The formatters try the current culture first. When that throws
 * ArgumentOutOfRangeException, or when a relative date gives nothing usable, they fall back to the
 * invariant culture or to Android's Java date formatters and log the fallback.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Music
{
    public static class DateTimeFormatHelper
    {
        private static readonly ThaiBuddhistCalendar Unused1 = new();
        private static readonly UmAlQuraCalendar Unused2 = new();

        /// <summary>
        /// Backslashes escape the colons so that they are literal separators in custom TimeSpan
        /// formats.
        /// </summary>
        const string MinutesAndSecondsFormatString = @"m\:ss";
        const string HoursMinutesAndSecondsFormatString = @"h\:mm\:ss";

        /// <summary>
        /// Segments are reversed so that index 0 is the last one, read as seconds, then minutes,
        /// hours and days; "1:02:03" gives 1 hour, 2 minutes and 3 seconds. A segment that is
        /// missing or fails to parse adds nothing, since NumberStyles.None rejects signs and
        /// spaces, so "" yields TimeSpan.Zero.
        /// </summary>
        public static TimeSpan ParseFeedItunesDuration(this string value)
        {
            TimeSpan attachmentDuration = default;
            var durationArray = value.Split(':', '.').Reverse().ToArray();

            if (int.TryParse(durationArray.ElementAtOrDefault(0), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var seconds))
                attachmentDuration = attachmentDuration.Add(TimeSpan.FromSeconds(seconds));

            if (int.TryParse(durationArray.ElementAtOrDefault(1), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var minutes))
                attachmentDuration = attachmentDuration.Add(TimeSpan.FromMinutes(minutes));

            if (int.TryParse(durationArray.ElementAtOrDefault(2), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var hours))
                attachmentDuration = attachmentDuration.Add(TimeSpan.FromHours(hours));

            if (int.TryParse(durationArray.ElementAtOrDefault(3), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var days))
                attachmentDuration = attachmentDuration.Add(TimeSpan.FromDays(days));

            return attachmentDuration;
        }

        /// <summary>
        /// Expects an XML Schema duration such as PT4M13S, which gives 4 minutes 13 seconds.
        /// Anything XmlConvert rejects is logged with the current culture and returns
        /// TimeSpan.Zero.
        /// </summary>
        public static TimeSpan ParseYouTubeTimeSpan(string value)
        {
            try
            {
                return System.Xml.XmlConvert.ToTimeSpan(value);
            }
            catch
            {
                Logger.LogEvent_Message("ParseError", ("TimeSpan", $"{CultureInfo.CurrentCulture} {value}"));
                return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Tries an invariant parse first. If that fails, a trailing zone abbreviation is swapped
        /// for a numeric offset and the parse is retried. If both fail, the event is logged and the
        /// current UTC time is returned, so callers always get a value.
        /// </summary>
        public static DateTimeOffset ParseInternetDateTime(string value)
        {
            if (DateTimeOffset.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                return date;

            if (!string.IsNullOrEmpty(value))
            {
                // Only the text after the last space is treated as a zone, and an unrecognised
                // zone leaves value unchanged for the second parse. Example: "Tue, 10 Jun 2003
                // 04:00:00 EDT" becomes "Tue, 10 Jun 2003 04:00:00 -0400".
                var lastIndex = value.LastIndexOf(' ');
                if (lastIndex >= 0)
                {
                    var zone = value.Substring(lastIndex + 1);
                    var dateWithoutZone = value.Remove(lastIndex);
                    switch (zone)
                    {
                        case "UT":
                        case "GMT":
                        case "Z":
                            value = $"{dateWithoutZone} GMT";
                            break;
                        case "EDT":
                            value = $"{dateWithoutZone} -0400";
                            break;
                        case "EST":
                        case "CDT":
                            value = $"{dateWithoutZone} -0500";
                            break;
                        case "CST":
                        case "MDT":
                            value = $"{dateWithoutZone} -0600";
                            break;
                        case "MST":
                        case "PDT":
                            value = $"{dateWithoutZone} -0700";
                            break;
                        case "PST":
                            value = $"{dateWithoutZone} -0800";
                            break;
                        case "A":
                            value = $"{dateWithoutZone} -0100";
                            break;
                        case "M":
                            value = $"{dateWithoutZone} -1200";
                            break;
                        case "N":
                            value = $"{dateWithoutZone} +0100";
                            break;
                        case "Y":
                            value = $"{dateWithoutZone} +1200";
                            break;
                    }
                }
            }

            if (DateTimeOffset.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date;

            Logger.LogEvent_Message("ParseError", ("DateTime", $"{CultureInfo.CurrentCulture} {value}"));
            return DateTimeOffset.UtcNow;
        }

        /// <summary>
        /// When current-culture formatting throws ArgumentOutOfRangeException, formats the same
        /// instant, passed as Unix milliseconds, with Java's SimpleDateFormat and logs the culture
        /// and the message.
        /// </summary>
        public static string ToYearString(this DateTimeOffset dateTime)
        {
            try
            {
                return dateTime.ToString("yyyy", CultureInfo.CurrentCulture);
            }
            catch (ArgumentOutOfRangeException e)
            {
                var result = new Java.Text.SimpleDateFormat("yyyy").Format(new Java.Util.Date(dateTime.ToUnixTimeMilliseconds()));
                Logger.LogEvent(nameof(DateTimeFormatHelper), ($"{CultureInfo.CurrentCulture} ToYearString", $"{result} {e.Message}"));

                return result;
            }
        }

        /// <summary>
        /// Picks one unit by size. Under a minute shows the seconds component, under an hour the
        /// minutes, and under a day hours alone or hours and minutes; a day or more goes to
        /// ToSongDurationString. Example: 90 minutes has Minutes 30, so text_hr_min gets 1 and 30,
        /// while exactly 2 hours gets text_hr with 2.
        /// </summary>
        public static string ToReadableString(this TimeSpan t)
        {
            if (t.TotalMinutes < 1) // seconds
            {
                return AppResource.String.text_sec.FormatUnicodeWrap(t.Seconds, "n0");
            }
            else if (t.TotalHours < 1) // minutes
            {
                return AppResource.String.text_min.FormatUnicodeWrap(t.Minutes, "n0");
            }
            else if (t.TotalDays < 1) // hours
            {
                if (t.Minutes == 0)
                {
                    return AppResource.String.text_hr.FormatUnicodeWrap(t.Hours, "n0");
                }
                else
                    return string.Format(CultureInfo.InvariantCulture, AppResource.String.text_hr_min, t.Hours.UnicodeWrap("n0"), t.Minutes.UnicodeWrap("n0"));
            }
            else // days
            {
                return t.ToSongDurationString();
            }
        }

        /// <summary>
        /// Under an hour gives m:ss (4 min 7 s is 4:07), and under a day h:mm:ss (1:05:09). The day
        /// case is tested first because h and mm show only the hour and minute components and would
        /// drop whole days; it uses the culture's "g" pattern and is retried with invariant culture
        /// if that throws.
        /// </summary>
        public static string ToSongDurationString(this TimeSpan timeSpan)
        {
            if (timeSpan.TotalDays >= 1) // days
            {
                try
                {
                    return timeSpan.ToString("g", CultureInfo.CurrentCulture);
                }
                catch (ArgumentOutOfRangeException e)
                {
                    Logger.LogEvent(nameof(DateTimeFormatHelper), ($"{CultureInfo.CurrentCulture} ToSongDurationString", e.Message));

                    return timeSpan.ToString("g", CultureInfo.InvariantCulture);
                }
            }
            else if (timeSpan.TotalHours >= 1)
            {
                return timeSpan.ToString(HoursMinutesAndSecondsFormatString, CultureInfo.InvariantCulture);
            }
            else
            {
                return timeSpan.ToString(MinutesAndSecondsFormatString, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Uses the same fallback as ToYearString but stays in .NET, reformatting with the
        /// invariant culture.
        /// </summary>
        public static string ToStringNoThrow(this DateTime dateTime, string format)
        {
            try
            {
                return dateTime.ToString(format, CultureInfo.CurrentCulture);
            }
            catch (ArgumentOutOfRangeException e)
            {
                Logger.LogEvent(nameof(DateTimeFormatHelper), ($"{CultureInfo.CurrentCulture} ToStringNoThrow", e.Message));

                return dateTime.ToString(format, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Thai always uses the Android formatters, and English returns the current-culture result
        /// as is. For other languages, today and yesterday labels return directly. A weekday or
        /// date string is kept only if it is non-empty and differs from the invariant-culture text.
        /// Otherwise, or if formatting threw, the Android result is used and logged.
        /// </summary>
        public static (bool IsToday, string DateTimeString) ToReadableString(this DateTimeOffset utc)
        {
            var language = PlatformUtilities.GetTwoLetterLanguageCode();

            if ("th".EqualsIgnoreCase(language))
            {
                return ToReadableString_Android(utc);
            }

            // Holds the rejected current-culture text or the exception message, so the log shows
            // what the Android result replaced.
            var threwMessage = string.Empty;
            try
            {
                var currentCultureResult = ToReadableStringThrowable(utc, CultureInfo.CurrentCulture);

                if ("en".EqualsIgnoreCase(language))
                    return currentCultureResult;

                threwMessage = currentCultureResult.DateTimeString;
                if (currentCultureResult.IsToday)
                    return currentCultureResult;

                if (string.IsNullOrEmpty(currentCultureResult.DateTimeString) == false)
                {
                    var invariantCultureResult = ToReadableStringThrowable(utc, CultureInfo.InvariantCulture);
                    if (string.Equals(currentCultureResult.DateTimeString, invariantCultureResult.DateTimeString, StringComparison.InvariantCultureIgnoreCase) == false)
                        return currentCultureResult;
                }
            }
            catch (ArgumentOutOfRangeException e)
            {
                threwMessage = e.Message;
            }

            var androidResult = ToReadableString_Android(utc);
            Logger.LogEvent(nameof(DateTimeFormatHelper), ($"{language} ({CultureInfo.CurrentCulture}) ToReadableString", $"{threwMessage} => {androidResult.DateTimeString}"));
            return androidResult;
        }

        /// <summary>
        /// Both today and yesterday set IsToday true, which makes ToReadableString return them
        /// without comparing cultures. Dates are compared as local times. Older dates show the
        /// weekday within 7 days, month and day ("m") within the same year, and year and month
        /// ("y") before that.
        /// </summary>
        static (bool IsToday, string DateTimeString) ToReadableStringThrowable(DateTimeOffset utc, System.Globalization.CultureInfo cultureInfo)
        {
            var local = utc.LocalDateTime;
            var now = DateTimeOffset.UtcNow.LocalDateTime;

            // 今日のデータ 
            if (now.Date == local.Date)
                return (true, AppResource.String.text_today);

            if (now.AddDays(-1).Date == local.Date)
                return (true, AppResource.String.text_yesterday);

            // 一週間以内
            if ((now - local).TotalDays < 7)
                return (false, local.ToString("dddd", cultureInfo));

            // 今年
            if (now.Year == local.Year)
                return (false, local.ToString("m", cultureInfo));
            else
                return (false, local.ToString("y", cultureInfo));
        }

        /// <summary>
        /// Handles today, yesterday and the last 7 days as ToReadableStringThrowable does, using
        /// Java's full weekday pattern EEEE. Any older date, whatever its year, is shown in the
        /// device's medium date format.
        /// </summary>
        static (bool IsToday, string DateTimeString) ToReadableString_Android(DateTimeOffset utc)
        {
            var local = utc.LocalDateTime;
            var now = DateTimeOffset.UtcNow.LocalDateTime;

            // 今日のデータ 
            if (now.Date == local.Date)
                return (true, AppResource.String.text_today);

            if (now.AddDays(-1).Date == local.Date)
                return (true, AppResource.String.text_yesterday);

            // 一週間以内
            if ((now - local).TotalDays < 7)
            {
                return (false, Format(new Java.Text.SimpleDateFormat("EEEE"), utc));
            }
            else
                return (false, Format(Android.Text.Format.DateFormat.GetMediumDateFormat(D.App.Instance.AppContext), utc));
        }

        /// <summary>
        /// Java's Date takes milliseconds since the Unix epoch, so the offset is dropped and only
        /// the instant is formatted.
        /// </summary>
        private static string Format(Java.Text.DateFormat dateFormat, DateTimeOffset date)
        {
            return dateFormat.Format(new Java.Util.Date(date.ToUnixTimeMilliseconds()));
        }
    }
}
