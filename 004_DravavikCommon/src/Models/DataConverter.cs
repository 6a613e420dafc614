/*
 * A Json.NET converter that accepts every type and, when reading, returns the parsed JSON token
 * tree instead of building an object of the requested type.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dravavik.Common.Models
{
    internal class DataConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object value, JsonSerializer serializer)
        {
            // Loads the whole current JSON value, whether object, array or scalar, and this token
            // is what the caller gets back.
            JToken t = JToken.Load(reader);
            foreach(JToken p in t.Children())
            {
              
            }

            return t;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {

        }
    }
}
