namespace Dravavik.Common.Contracts;

/// <summary>
/// A sound the chime service plays; each is a file named after it in Resources/Sounds beside the
/// program.
/// </summary>
public enum ChimeType
{
    Alarm
}
