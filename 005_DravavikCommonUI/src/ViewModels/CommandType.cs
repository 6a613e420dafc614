/*
 * Command kinds: delete, abort or download.
 */
namespace Dravavik.Common.UI.ViewModels
{
    public enum CommandType
    {
        Delete,
        Abort,
        Download
    }
}
