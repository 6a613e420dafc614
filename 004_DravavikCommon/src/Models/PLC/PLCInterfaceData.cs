using Newtonsoft.Json;

namespace Dravavik.Common.Models.PLC;

/// <summary>
/// One interface configured on the local keyboard server: its device type and the port it uses.
/// </summary>
public class PLCInterfaceData
{
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string Id { get; set; }

    /// <summary>
    /// The device option name, e.g. "PLC_Tcp" or "Vn_Keypad".
    /// </summary>
    public string Type { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public TcpPort Tcp { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public UsbPort Usb { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public SerialPort Serial { get; set; }

    /// <summary>
    /// Marked for removal on the next save; never sent.
    /// </summary>
    [JsonIgnore]
    public bool IsDeleted { get; set; }

    /// <summary>
    /// The JSON body the keyboard server takes for this interface.
    /// </summary>
    public string GetPayload()
    {
        return JsonConvert.SerializeObject(this);
    }
}

public class TcpPort
{
    public int Port { get; set; }
}

public class UsbPort
{
    public int Port { get; set; }
}

public class SerialPort
{
    public int Port { get; set; }
    public int BaudRate { get; set; }
    public int DataBits { get; set; }
    public string Parity { get; set; }
    public string StopBits { get; set; }
}
