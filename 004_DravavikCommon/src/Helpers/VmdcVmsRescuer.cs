using Dravavik.Common.Models.VMDC;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dravavik.Common.Helpers;

/// <summary>
/// Reads the VMDC state payloads that arrive with VMDC command notifications.
/// </summary>
public static class VmdcVmsRescuer
{
    /// <summary>
    /// The payload sits under a top-level "Data" object, or is the object itself; blank text gives
    /// null.
    /// </summary>
    public static VmdcStatePayload GetStatePayload(string json)
    {
        if (string.IsNullOrWhiteSpace(json)) return null;
        var jObject = JObject.Parse(json);
        return (jObject.GetValue("Data") as JObject ?? jObject).ToObject<VmdcStatePayload>();
    }

    public static string Serialize(this VmdcMessage message)
    {
        return JsonConvert.SerializeObject(message, VmdcMessageSettings);
    }

    public static VmdcMessage DeSerialize(this string extraData)
    {
        return JsonConvert.DeserializeObject<VmdcMessage>(extraData, VmdcMessageSettings);
    }

    /// <summary>
    /// The message carried by a state that names no command type of its own: its command is sent
    /// back as a notification, so that peers undo what the state changed.
    /// </summary>
    public static VmdcMessage GetUndoCommand(this VmdcStatePayload state)
    {
        var message = state.ExtraData?.DeSerialize();
        if (message?.VmdcPayload == null) return null;
        message.CommandType = CommandType.Notification;
        return message;
    }

    private const string BasicLayoutPrefix = "Basic_Layout_";

    /// <summary>
    /// The server's name of a grid layout: "kxk" for a basic square grid, e.g. "Basic_Layout_4"
    /// gives "2x2"; any other template key is its own name.
    /// </summary>
    public static string GetViewName(this string templateKey)
    {
        if (templateKey != null && templateKey.StartsWith(BasicLayoutPrefix) &&
            int.TryParse(templateKey[BasicLayoutPrefix.Length..], out var cells))
        {
            var side = (int)Math.Round(Math.Sqrt(cells));
            if (side * side == cells) return $"{side}x{side}";
        }

        return templateKey;
    }

    /// <summary>
    /// The template key of a layout the server names: "2x2" gives "Basic_Layout_4", no name gives
    /// the one-cell grid, and any other name is taken as a template key.
    /// </summary>
    public static string GetLayoutType(string viewName)
    {
        if (string.IsNullOrWhiteSpace(viewName)) return BasicLayoutPrefix + 1;
        var sides = viewName.ToLowerInvariant().Split('x');
        if (sides.Length == 2 && int.TryParse(sides[0], out var rows) && int.TryParse(sides[1], out var columns) && rows == columns)
            return BasicLayoutPrefix + rows * columns;

        return viewName;
    }

    /// <summary>
    /// Payloads are subclasses of VmdcPayload, so their type names travel with them.
    /// </summary>
    private static readonly JsonSerializerSettings VmdcMessageSettings = new() { TypeNameHandling = TypeNameHandling.Auto };
}
