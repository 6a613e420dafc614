namespace Dravavik.Configuration.Helper;

/// <summary>
/// Audit operations (written through nameof).
/// </summary>
public enum AuditOpType
{
    Click,
    Update,
    Add,
    Delete
}
