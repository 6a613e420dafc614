namespace Dravavik.Common.UI.ViewModels;

/// <summary>
/// One entry of PresetsControl's list.
/// </summary>
public class PresetsModel
{
    public string Name { get; set; }
    public PresetType PresetType { get; set; }
}
