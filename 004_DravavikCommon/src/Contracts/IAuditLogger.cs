/*
 * Registers audit keys and writes async audit entries by key, type, operation and action.
 */
namespace Dravavik.Common.Contracts;

public interface IAuditLogger
{
    void Register(string auditKey);
    Task Log(string auditKey, string auditEntryType, string auditOperationType, string userAction);
}
