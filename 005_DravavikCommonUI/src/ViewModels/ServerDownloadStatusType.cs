/*
 * Result of a server download: full success, partial success or failure.
 */
namespace Dravavik.Common.UI.ViewModels
{
    public enum ServerDownloadStatusType
    {
        Sucess,PartialSuccess,Failed
    }
}
