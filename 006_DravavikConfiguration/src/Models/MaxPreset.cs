/*
 * Holds preset limits: the tour limit is nullable, the preset limit is not.
 */
namespace Dravavik.Configuration.Models;

public class MaxPreset
{ 
    public int MaxPresets { get; set; }

    public int? MaxPresetsTours { get; set; }
}
