/*
 * Exposes a TCP-type PLC device with a reactive command stream, and turns a system event's JSON
 * text into a PLCCommand by reading its nested "Data" object.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Dravavik.Common.Contracts;
using Dravavik.Common.Contracts.PLC;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.Models.PLC.Commands;

namespace Dravavik.Common.Services.PLC.Devices;

public class PLCKeyboard : IPLCDevice
{
    private INotificationService _notificationService;
    private Subject<PLCCommand> _commandStream;

    public PLCType PLCType => PLCType.TCP;

    public bool IsActive { get; set; }

    public IObservable<PLCCommand> GetCommandStream()
    {
        return _commandStream;
    }

    /// <summary>
    /// Blank text, or JSON without an object-valued "Data" property, gives null; malformed JSON
    /// makes JObject.Parse throw instead.
    /// </summary>
    private PLCCommand GetCommand(string data)
    {
        if (string.IsNullOrWhiteSpace(data)) return null;
        var jObject = JObject.Parse(data);
        if (jObject?.GetValue("Data") is JObject obj && obj != null)
        {
            return obj.ToObject<PLCCommand>();
        }
        return null;
    }

    private PLCCommand GetCommand(SystemEvent v)
    {
        return GetCommand(v.GetObject()?.Value);
    }
}
