namespace Dravavik.Configuration.Helper;

/// <summary>
/// Audit entry kinds (written through nameof).
/// </summary>
public enum AuditType
{
    Navigation,
    Modification
}
