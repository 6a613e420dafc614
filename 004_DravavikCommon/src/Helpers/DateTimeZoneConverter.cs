/*
 * A Newtonsoft converter for DateTime that treats JSON values as UTC. Reading parses the text and
 * shifts it to the machine's local zone, and writing shifts the value back to UTC.
 */
using Newtonsoft.Json;
using System;

namespace Dravavik.Common.Helpers
{
    internal class DateTimeZoneConverter : JsonConverter
    {
        private TimeZoneInfo localTimeZone = TimeZoneInfo.Local;
        public override bool CanConvert(Type objectType) => objectType == typeof(DateTime);

        public override object? ReadJson(JsonReader reader, Type objectType, object? value, JsonSerializer serializer)
        {
            if (reader.Value == null) { return null; }
            // ConvertTimeFromUtc accepts Utc or Unspecified kinds, so text parsed without an
            // offset is taken as UTC.
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.Parse(reader.Value.ToString()), localTimeZone);
        }

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            writer.WriteValue(TimeZoneInfo.ConvertTimeToUtc((DateTime)value, localTimeZone));
        }
    }
}
