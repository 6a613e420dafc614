/*
 * Kinds of archive task: automatic data archiving or automatic media archiving.
 */
namespace Dravavik.Configuration.Models
{
    public enum ArchiveTaskType
    {
        DataAutoArchive,
        MediaAutoArchive
    }
}
