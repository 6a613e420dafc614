/*
 * Hands out audit loggers resolved from the Prism container by module name, and creates a new
 * SystemLogger for each request.
 */
using Prism.Ioc;

namespace Dravavik.Common.Services
{
    public class LoggerFactory : Contracts.ILoggerFactory
    {
        public Contracts.IAuditLogger GetAuditLogger(string module)
        {
            return ContainerLocator.Container.Resolve<Contracts.IAuditLogger>(module);
        }

        public Contracts.ISystemLogger GetSystemLogger(string name)
        {
            return new SystemLogger(name);
        }
    }
}
