/*
 * Hands out system loggers by name and audit loggers by module.
 */
namespace Dravavik.Common.Contracts
{
    public interface ILoggerFactory
    {
        ISystemLogger GetSystemLogger(string name);
        IAuditLogger GetAuditLogger(string module);
    }
}
