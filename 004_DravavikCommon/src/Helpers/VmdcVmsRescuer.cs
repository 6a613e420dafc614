using Dravavik.Common.Models.VMDC;
using Dravavik.Common.UI.Helpers;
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

    /// <summary>
    /// The basic square grids, by their side: 1x1 to 6x6.
    /// </summary>
    private static readonly string[] SquareLayouts =
    {
        LayoutTemplateKeys.Basic_Layout_1, LayoutTemplateKeys.Basic_Layout_4, LayoutTemplateKeys.Basic_Layout_9,
        LayoutTemplateKeys.Basic_Layout_16, LayoutTemplateKeys.Basic_Layout_25, LayoutTemplateKeys.Basic_Layout_36
    };

    /// <summary>
    /// The server's name of a grid layout: "kxk" for a basic square grid, e.g. Basic_Layout_4
    /// gives "2x2"; any other template key is its own name.
    /// </summary>
    public static string GetViewName(this string templateKey)
    {
        var side = Array.IndexOf(SquareLayouts, templateKey) + 1;
        return side > 0 ? $"{side}x{side}" : templateKey;
    }

    /// <summary>
    /// The template key of a layout the server names: "2x2" gives Basic_Layout_4, no name gives
    /// the one-cell grid, and any other name is taken as a template key.
    /// </summary>
    public static string GetLayoutType(string viewName)
    {
        if (string.IsNullOrWhiteSpace(viewName)) return LayoutTemplateKeys.Basic_Layout_1;
        var sides = viewName.ToLowerInvariant().Split('x');
        if (sides.Length == 2 && int.TryParse(sides[0], out var rows) && int.TryParse(sides[1], out var columns) &&
            rows == columns && rows >= 1 && rows <= SquareLayouts.Length)
            return SquareLayouts[rows - 1];

        return viewName;
    }

    /// <summary>
    /// Payloads are subclasses of VmdcPayload, so their type names travel with them.
    /// </summary>
    private static readonly JsonSerializerSettings VmdcMessageSettings = new() { TypeNameHandling = TypeNameHandling.Auto };
}
