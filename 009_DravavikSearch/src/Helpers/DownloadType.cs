namespace Dravavik.Search.Helpers
{
    /// <summary>
    /// The export formats the audit log offers; the export command takes their names.
    /// </summary>
    public enum DownloadType
    {
        Html,
        Excel
    }
}
