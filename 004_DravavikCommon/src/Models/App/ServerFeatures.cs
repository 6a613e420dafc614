namespace Dravavik.Common.Models.App;

/// <summary>
/// What the connected server version supports: from the server's own feature list, or from the
/// Versioning entries of the app settings for older servers. All off by default.
/// </summary>
public class ServerFeatures
{
    public bool TreeHierarchyV2Supported { get; set; }
    public bool TwoWayAudioSupported { get; set; }
    public bool StandAlonePlayerExport { get; set; }
    public bool VMDCSupported { get; set; }
    public bool VaxActionPlanSupported { get; set; }
    public bool BulkAlarmSupported { get; set; }
    public bool MuseumSearchAIFiltersSupported { get; set; }
    public bool ConfigModuleSupported { get; set; }
}
