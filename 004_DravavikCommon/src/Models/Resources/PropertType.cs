namespace Dravavik.Common.Models.Resources;

/// <summary>
/// Numbered implicitly from zero; the trailing comments name the resource each property applies to.
/// </summary>
public enum PropertType
{
    AutoLogin, // device
    AuxSupported,  //ptz
    DigitalInputIdleStateSupported, // digital input
    SharedConfiguration, // nvr
}
