namespace Dravavik.Configuration.ViewModels.Resources.Maps
{
    /// <summary>
    /// One icon assigned to one map resource, as IMapService.UploadResourceIcon sends it.
    /// </summary>
    public class MapIconUpdateModel
    {
        public string OriginalFileName { get; set; }
        public string SavedFilePath { get; set; }
        public string SourceId { get; set; }
        public string Type { get; set; }
    }
}
