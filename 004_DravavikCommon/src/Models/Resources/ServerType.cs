namespace Dravavik.Common.Models.Resources;

/// <summary>
/// Al lowed types of the managed server. 
/// When connected to the device directly use the device server type.
/// </summary>
public enum ServerType
{
    /// <summary>
    /// NVR is zero and is the default server type.
    /// </summary>
    NVR,
    Device,
    AccessControl,
    InternetGateway,
}
