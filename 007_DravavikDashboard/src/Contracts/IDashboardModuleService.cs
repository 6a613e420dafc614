/*
 * Declares a dashboard module contract that exposes only a system logger.
 */
using Dravavik.Common.Contracts;

namespace Dravavik.Dashboard.Contracts
{
    public interface IDashboardModuleService
    {
        public ISystemLogger Logger { get; }
    }
}
