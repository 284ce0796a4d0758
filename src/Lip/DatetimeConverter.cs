/*
 * Writes date values as text in the form yyyy/MM/dd HH:mm:ss and reads any parsable date text back
 * as a local DateTime.
 */
using System;
using Newtonsoft.Json;

namespace Lip
{
    public class DatetimeConverter : JsonConverter
    {
        public DatetimeConverter()
        {
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is DateTime)
            {
                writer.WriteValue(((DateTime)value).ToString("yyyy/MM/dd HH:mm:ss"));
            }
            else if (value is DateTime? && (value as DateTime?).HasValue)
            {
                writer.WriteValue(((DateTime?)value).Value.ToString("yyyy/MM/dd HH:mm:ss"));
            }
            else
            {
                // Any other value is written as its string form, and null becomes an empty string.
                writer.WriteValue(string.Empty + value);
            }

        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            string str = (string)reader.Value;
            var time = new DateTime();
            // Parsing follows the current culture; the result is marked Local without shifting its
            // clock time, and unparsable text yields null.
            if (DateTime.TryParse(str, out time))
            {
                return DateTime.SpecifyKind(time, DateTimeKind.Local);
            }
            return null;
        }

        public override bool CanConvert(Type objectType)
        {
            // Accepts every type, so every value handed to this converter goes through these two
            // methods.
            return true;
        }
    }
}
