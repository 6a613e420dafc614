/*
 * Plain data carriers that pair a resource id with a status string or with a list of presets.
 */
using System.Collections.Generic;

namespace Dravavik.Common.UI.ViewModels;

public class DeiveStatusInfo
{
    public string ResourceId { get; set; }
    public string Status { get; set; }
}

public class setPresetInfo
{
    public string ResourceId { get; set; }
    public List<Models.PresetDetails> Presets { get; set; }
}
