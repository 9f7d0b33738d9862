/*
 * Newtonsoft.Json converter for decimal and decimal?: reading turns the token into
 * invariant-culture text before parsing, and writing hands the value, null included, to the writer
 * as a decimal.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Renrilix.Partners.Domain
{
    /// <summary>
    /// Reads a decimal from a JSON number or string (either decimal separator); writes it as a number.
    /// </summary>
    public class DecimalConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(decimal) || objectType == typeof(decimal?);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // JSON null gives 0 for decimal and null for decimal?.
            if (reader.TokenType == JsonToken.Null)
                return objectType == typeof(decimal) ? 0m : (decimal?)null;
            // Numbers and strings both pass through their invariant text form, and a comma becomes
            // a point, so "12,5" reads as 12.5.
            var text = Convert.ToString(reader.Value, CultureInfo.InvariantCulture).Trim().Replace(',', '.');
            // A blank string gives null only for decimal?; for decimal it reaches decimal.Parse,
            // which throws FormatException.
            if (text.Length == 0 && objectType == typeof(decimal?))
                return null;
            // AllowExponent also accepts forms such as "1.5e3", read as 1500.
            return decimal.Parse(text, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue((decimal?)value);
        }
    }
}
