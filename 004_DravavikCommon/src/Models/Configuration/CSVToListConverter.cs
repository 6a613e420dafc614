using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dravavik.Common.Models.Configuration;

/// <summary>
/// Reads a comma-separated string (or a JSON array) into a list of strings, and writes the list
/// back as one comma-separated string.
/// </summary>
public class CSVToListConverter : JsonConverter<List<string>>
{
    public override List<string> ReadJson(JsonReader reader, Type objectType, List<string> existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        return reader.TokenType switch
        {
            JsonToken.Null => null,
            JsonToken.StartArray => JArray.Load(reader).ToObject<List<string>>(),
            _ => reader.Value?.ToString()
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList()
        };
    }

    public override void WriteJson(JsonWriter writer, List<string> value, JsonSerializer serializer)
    {
        writer.WriteValue(value == null ? null : string.Join(",", value));
    }
}
