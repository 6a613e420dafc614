namespace Dravavik.Common.Models;

/// <summary>
/// None sits in the middle at value 2, not zero; a default field holds AUX, not None.
/// </summary>
public enum ResourcePermission
{
    AUX,
    Live,
    None,
    Playback,
    PTZ,
    ViewResource,
    Masking,
    // The Configuration module (006) uses these.
    OPERATE
}
