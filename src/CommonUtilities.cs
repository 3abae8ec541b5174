using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;

namespace Music
{
    public static class CommonUtilities
    {
        private const string FileProtocol = "file://";
        private const string ContentProtocol = "content://";

        /// <summary>
        /// The UI thread's context, taken when this class is first used; if that happens off the UI thread,
        /// the first context seen later is taken, as only the main looper installs one.
        /// </summary>
        private static SynchronizationContext uiContext = SynchronizationContext.Current;

        internal static SynchronizationContext UIContext => uiContext ??= SynchronizationContext.Current;

        //
        // THREADS AND TASKS
        //

        public static bool IsOnUIThread() => UIContext != null && SynchronizationContext.Current == UIContext;

        public static void ContinueWithUIThread(this Task task, Action<Task> action)
        {
            var context = UIContext;
            task.ContinueWith(t =>
            {
                if (context == null)
                {
                    action(t);
                }
                else
                {
                    context.Post(_ => action(t), null);
                }
            }, TaskScheduler.Default);
        }

        public static void ContinueWithUIThread<T>(this Task<T> task, Action<Task<T>> action) => ContinueWithUIThread((Task)task, t => action(task));

        /// <summary>
        /// Lets the task run on unobserved; if it fails, the exception is logged.
        /// </summary>
        public static void FireAndForget(this Task task)
        {
            task.ContinueWith(t => t.Exception.LogException(), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// True when the task ended within the timeout; the task itself is not stopped.
        /// </summary>
        public static async Task<bool> RunWithTimeout(Task task, int milliseconds)
        {
            return await Task.WhenAny(task, Task.Delay(milliseconds)).ConfigureAwait(false) == task;
        }

        //
        // JSON AND XML
        //

        /// <summary>
        /// Reads JSON into the DTO (System.Text.Json, names as written); returns default and logs when
        /// the text does not parse. logContext, such as the query, goes into the log.
        /// </summary>
        public static T ReadToObject<T>(string json, string logContext = null)
        {
            try
            {
                return JsonSerializer.Deserialize<T>(json);
            }
            catch (Exception e)
            {
                e.LogException((nameof(ReadToObject), $"{typeof(T).Name} {logContext}"));
                return default;
            }
        }

        public static string SerializeToJson_Throwable(object value) => JsonSerializer.Serialize(value, value.GetType());

        public static JArray DeserializeJsonArray(string json)
        {
            try
            {
                return JArray.Parse(json);
            }
            catch (Exception e)
            {
                e.LogException((nameof(DeserializeJsonArray), json?.Length.ToString(CultureInfo.InvariantCulture)));
                return null;
            }
        }

        public static T Deserialize_Throwable<T>(Stream stream) => (T)new XmlSerializer(typeof(T)).Deserialize(stream);

        public static void Serialize_Throwable(object value, Type type, Stream stream) => new XmlSerializer(type).Serialize(stream, value);

        public static T Deserialize_NoThrow<T>(byte[] xml, string fileName)
        {
            try
            {
                using (var stream = new MemoryStream(xml))
                {
                    return Deserialize_Throwable<T>(stream);
                }
            }
            catch (Exception e)
            {
                e.LogException((nameof(Deserialize_NoThrow), fileName));
                return default;
            }
        }

        /// <summary>
        /// XML text of the value under its own type, or null when it cannot be serialized.
        /// </summary>
        public static string Serialize_NoThrow(object value)
        {
            try
            {
                using (var writer = new StringWriter(CultureInfo.InvariantCulture))
                {
                    new XmlSerializer(value.GetType()).Serialize(writer, value);
                    return writer.ToString();
                }
            }
            catch (Exception e)
            {
                e.LogException((nameof(Serialize_NoThrow), value?.GetType().Name));
                return null;
            }
        }

        public static object Deserialize_NoThrow(this string xml, Type type)
        {
            try
            {
                using (var reader = new StringReader(xml))
                {
                    return new XmlSerializer(type).Deserialize(reader);
                }
            }
            catch (Exception e)
            {
                e.LogException((nameof(Deserialize_NoThrow), type?.Name));
                return null;
            }
        }

        //
        // TIME AND NUMBERS
        //

        public static bool TimePassThan(long utcTicks, TimeSpan span) => DateTimeOffset.UtcNow.UtcTicks - utcTicks > span.Ticks;

        /// <summary>
        /// The bucket that holds the value, e.g. 130 with size 50 gives "100-150", so logs group similar values.
        /// </summary>
        public static string GetNumberBucket(this double value, double bucketSize)
        {
            var lower = Math.Floor(value / bucketSize) * bucketSize;
            return string.Create(CultureInfo.InvariantCulture, $"{lower}-{lower + bucketSize}");
        }

        /// <summary>
        /// 950 stays "950", 12345 gives "12.3K", 4560000 gives "4.6M".
        /// </summary>
        public static string KiloFormat(this long value)
        {
            if (value >= 1_000_000)
            {
                return (value / 1_000_000D).ToString("0.#", CultureInfo.CurrentCulture) + "M";
            }

            if (value >= 1_000)
            {
                return (value / 1_000D).ToString("0.#", CultureInfo.CurrentCulture) + "K";
            }

            return value.ToString(CultureInfo.CurrentCulture);
        }

        public static TimeSpan FromMilliseconds_NormalizedToNonNegativeSeconds(this long milliseconds) => TimeSpan.FromSeconds(Math.Max(0, milliseconds / 1000));

        public static TimeSpan FromMilliseconds_NormalizedToNonNegativeSeconds(this int milliseconds) => FromMilliseconds_NormalizedToNonNegativeSeconds((long)milliseconds);

        public static TimeSpan FromSeconds_NormalizedToNonNegativeSeconds(int seconds) => TimeSpan.FromSeconds(Math.Max(0, seconds));

        public static List<List<T>> SplitList<T>(List<T> list, int size)
        {
            var lists = new List<List<T>>();
            for (var i = 0; i < list.Count; i += size)
            {
                lists.Add(list.GetRange(i, Math.Min(size, list.Count - i)));
            }

            return lists;
        }

        //
        // STRINGS
        //

        public static bool EqualsIgnoreCase(this string value, string other) => string.Equals(value, other, StringComparison.OrdinalIgnoreCase);

        public static bool ContainsIgnoreCase(this string value, string part) => value != null && value.Contains(part, StringComparison.OrdinalIgnoreCase);

        public static string GetOrDefault(this string value, string defaultValue) => string.IsNullOrWhiteSpace(value) ? defaultValue : value;

        /// <summary>
        /// Text from outside (APIs, feeds, tags) as it may be kept: never null, trimmed, and without the
        /// characters XML cannot hold, so a store holding it can always be saved.
        /// </summary>
        public static string Sanitize(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            var builder = new StringBuilder(value.Length);
            for (var i = 0; i < value.Length; i++)
            {
                if (XmlConvert.IsXmlChar(value[i]))
                {
                    builder.Append(value[i]);
                }
                else if (i + 1 < value.Length && XmlConvert.IsXmlSurrogatePair(value[i + 1], value[i]))
                {
                    builder.Append(value, i++, 2);
                }
            }

            return builder.ToString().Trim();
        }

        /// <summary>
        /// HTML as plain text: line breaks and paragraphs become new lines, tags go, entities are decoded.
        /// </summary>
        public static string NormalizeHtml(this string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return string.Empty;
            }

            var text = Regex.Replace(html, @"<\s*br\s*/?\s*>|<\s*/\s*(p|div|li|h\d)\s*>", "\n", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", string.Empty));
            return Regex.Replace(text, @"[ \t]*\n\s*\n\s*", "\n\n").Trim();
        }

        public static string ReplaceCommaWithTwoCommas(string value) => value?.Replace(",", ",,", StringComparison.Ordinal);

        /// <summary>
        /// Only digits, lower-case letters a-z and hyphens, e.g. for file and blob names made from ids.
        /// </summary>
        public static string GetDigitLowerLetterHyphen(string value) => new string(value.ToLowerInvariant().Where(c => c is (>= '0' and <= '9') or (>= 'a' and <= 'z') or '-').ToArray());

        public static string RemoveDigit(string value) => new string(value.Where(c => !char.IsDigit(c)).ToArray());

        public static string StripNewLines(string value) => Regex.Replace(value ?? string.Empty, @"\s*[\r\n]+\s*", " ");

        public static string TrimUserInput(this string value) => Regex.Replace(value ?? string.Empty, @"\s+", " ").Trim();

        /// <summary>
        /// When the message holds the given text, that text alone is the simple message, so messages that
        /// differ only in paths or positions log as one.
        /// </summary>
        public static bool TrySimplifyExceptionMessage(this string message, string text, out string simpleMessage)
        {
            var found = message != null && message.Contains(text, StringComparison.Ordinal);
            simpleMessage = found ? text : message;
            return found;
        }

        //
        // FILES AND URIS
        //

        public static string AppendFileProtocol(string path) => FileProtocol + path;

        public static string RemoveFileProtocol(this string uri) => uri.IsFileProtocol() ? uri.Substring(FileProtocol.Length) : uri;

        public static bool IsFileProtocol(this string uri) => uri != null && uri.StartsWith(FileProtocol, StringComparison.OrdinalIgnoreCase);

        public static bool IsContentProtocol(string uri) => uri != null && uri.StartsWith(ContentProtocol, StringComparison.OrdinalIgnoreCase);

        public static string GetProtocol(string uri)
        {
            var index = uri?.IndexOf("://", StringComparison.Ordinal) ?? -1;
            return index > 0 ? uri.Substring(0, index) : string.Empty;
        }

        public static string GetFileNameNoThrow(this string path, bool withExtension = true)
        {
            try
            {
                return withExtension ? Path.GetFileName(path) : Path.GetFileNameWithoutExtension(path);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static string GetFileExtensionNoThrow(this string path)
        {
            try
            {
                return Path.GetExtension(path);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
