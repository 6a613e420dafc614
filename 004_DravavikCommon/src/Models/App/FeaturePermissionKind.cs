/*
 * Feature access level; ReadWrite is 3, numerically Read (1) combined with Write (2).
 */
namespace Dravavik.Common.Models.App;

public enum FeaturePermissionKind
{
    None = 0,
    Read = 1,
    Write = 2,
    ReadWrite = 3
}
