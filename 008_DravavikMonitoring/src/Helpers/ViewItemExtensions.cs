using Newtonsoft.Json.Linq;
using Dravavik.Common.Models;

namespace Dravavik.Common.Helpers;

/// <summary>
/// Reads the player settings a saved view keeps for one of its cells.
/// </summary>
public static class ViewItemExtensions
{
    /// <summary>
    /// Item1 is the preset number the cell's camera goes to when the view opens (its "Preset" or
    /// "PresetNumber" setting), or null when the settings name none.
    /// </summary>
    public static Tuple<dynamic> GetViewTokens(this ViewItem viewItem)
    {
        var settings = viewItem?.Settings switch
        {
            JObject jObject => jObject,
            string text when text.TrimStart().StartsWith('{') => JObject.Parse(text),
            null => null,
            var other => JObject.FromObject(other)
        };
        var preset = settings?.GetValue("Preset", StringComparison.OrdinalIgnoreCase)
                     ?? settings?.GetValue("PresetNumber", StringComparison.OrdinalIgnoreCase);
        return Tuple.Create<dynamic>(preset?.Type == JTokenType.Integer ? preset.Value<int>() : null);
    }
}
