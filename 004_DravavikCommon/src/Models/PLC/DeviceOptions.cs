namespace Dravavik.Common.Models.PLC;

/// <summary>
/// The interface types the local keyboard server offers, each with the values it accepts.
/// </summary>
public class DeviceOptions
{
    public PLCSerial PLC_Serial { get; set; }
    public PLCTcp PLC_Tcp { get; set; }
    public Vn14XX Vn_14XX { get; set; }
    public Vn1500SCCS Vn_1500SCCS { get; set; }
    public VnKeypad Vn_Keypad { get; set; }
}

public class PLCInterfaceType
{
    /// <summary>
    /// The option name, stamped on by the settings screen.
    /// </summary>
    public string Type { get; set; }
}

public class PLCSerial : PLCInterfaceType
{
    public SerialOptions Serial { get; set; }
}

public class PLCTcp : PLCInterfaceType
{
    public TcpOptions Tcp { get; set; }
}

public class Vn14XX : PLCInterfaceType
{
    public SerialOptions Serial { get; set; }
}

public class Vn1500SCCS : PLCInterfaceType
{
    public TcpOptions Tcp { get; set; }
}

public class VnKeypad : PLCInterfaceType
{
    public UsbOptions Usb { get; set; }
}

public class SerialOptions
{
    public List<int> Port { get; set; }
    public List<int> BaudRate { get; set; }
    public List<int> DataBits { get; set; }
    public List<string> Parity { get; set; }
    public List<string> StopBits { get; set; }
}

public class TcpOptions
{
    public int MinPort { get; set; }
}

public class UsbOptions
{
    public List<int> Port { get; set; }
}
