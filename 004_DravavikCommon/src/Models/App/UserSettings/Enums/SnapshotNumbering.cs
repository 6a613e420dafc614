/*
 * How snapshot files are numbered; Sequence is 0 and therefore the default.
 */
namespace Dravavik.Common.Models.App.UserSettings.Enums;

public enum SnapshotNumbering
{
    Sequence,
    DateTime
}
