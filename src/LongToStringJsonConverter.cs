/*
 * JSON converter for long values. It accepts the number either as a JSON number or as a quoted
 * string, and always writes it back as an invariant-culture string. Reading tries a strict UTF-8
 * parse first, then a general string parse, and finally the numeric token reader.
 */
using System;
using System.Buffers;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Music
{
    public class LongToStringJsonConverter : JsonConverter<long>
    {
        public override long Read(ref Utf8JsonReader reader, Type type, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.String)
            {
                // A value split across buffer segments is copied into one array so that the parser
                // sees all of it.
                ReadOnlySpan<byte> span = reader.HasValueSequence ? reader.ValueSequence.ToArray() : reader.ValueSpan;
                // Requiring every byte to be consumed rejects text such as "12abc" at this step.
                if (System.Buffers.Text.Utf8Parser.TryParse(span, out long number, out int bytesConsumed) && span.Length == bytesConsumed)
                {
                    return number;
                }

                // The fallback parses the decoded string with the current culture and its default
                // number style.
                if (long.TryParse(reader.GetString(), out number))
                {
                    return number;
                }
            }

            // Numeric tokens are read here. A string that neither parser accepted also lands here,
            // and GetInt64 throws for a string token.
            return reader.GetInt64();
        }

        /// <summary>
        /// Writes the number to the specified writer.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, long longValue, JsonSerializerOptions options)
        {
            writer.WriteStringValue(longValue.ToString(CultureInfo.InvariantCulture));
        }
    }
}
