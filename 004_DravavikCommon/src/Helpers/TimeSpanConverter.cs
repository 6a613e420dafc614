using System.Globalization;
using Newtonsoft.Json;

namespace Dravavik.Common.Helpers;

/// <summary>
/// Reads a TimeSpan given either as a number of seconds or as text such as "00:20:00"; writes the
/// text form.
/// </summary>
public class TimeSpanConverter : JsonConverter<TimeSpan>
{
    public override TimeSpan ReadJson(JsonReader reader, Type objectType, TimeSpan existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        return reader.TokenType switch
        {
            JsonToken.Integer or JsonToken.Float => TimeSpan.FromSeconds(Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture)),
            JsonToken.String when double.TryParse((string)reader.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds) => TimeSpan.FromSeconds(seconds),
            JsonToken.String => TimeSpan.Parse((string)reader.Value, CultureInfo.InvariantCulture),
            _ => existingValue
        };
    }

    public override void WriteJson(JsonWriter writer, TimeSpan value, JsonSerializer serializer)
    {
        writer.WriteValue(value.ToString("c", CultureInfo.InvariantCulture));
    }
}
