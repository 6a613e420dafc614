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

    /// <summary>
    /// Payloads are subclasses of VmdcPayload, so their type names travel with them.
    /// </summary>
    private static readonly JsonSerializerSettings VmdcMessageSettings = new() { TypeNameHandling = TypeNameHandling.Auto };
}
