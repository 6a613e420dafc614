/*
 * Outcome of the last backup: All, None or Partial; All is 0.
 */
namespace Dravavik.Configuration.Models
{
    public enum LastBackupSuccess
    {
        All,
        None,
        Partial
    }
}
