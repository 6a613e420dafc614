/*
 * Converts a permission array to and from a single comma-separated JSON string, so reading and
 * writing share one format.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Dravavik.Common.Models;

namespace Dravavik.Common.Helpers
{
    public class StringToArrayConverter : JsonConverter<ResourcePermission[]>
	{
		public override ResourcePermission[]? ReadJson(JsonReader reader, Type objectType, ResourcePermission[]? existingValue, bool hasExistingValue, JsonSerializer serializer)
		{
			List<ResourcePermission> permissionList = new List<ResourcePermission>();
			// A JSON null reads as an empty array, and each comma-separated piece that fails
			// Enum.TryParse is skipped without an error.
			if (reader.Value == null)
			{
				return permissionList.ToArray();
			}
			var v = reader.Value.ToString().Split(',');
			v.ToList().ForEach(s =>
			{
				if (Enum.TryParse(s, out ResourcePermission per))
				{
					permissionList.Add(per);
				}
			});

			return permissionList.ToArray();
		}

		public override void WriteJson(JsonWriter writer, ResourcePermission[]? value, JsonSerializer serializer)
		{
			writer.WriteValue(value == null ? null : string.Join(",", value));
		}
	}
}
