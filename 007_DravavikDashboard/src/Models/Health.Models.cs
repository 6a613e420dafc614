using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;

namespace Dravavik.Dashboard.Models
{
    /// <summary>
    /// None is 0, the default value, meaning no category is chosen; the rest match the dashboard's
    /// five health streams.
    /// </summary>
    public enum ResourceCategory
    {
        None,
        AppServer,
        NVR,
        Camera,
        Gateway,
        Security
    }
    

    /// <summary>
   /// Represents the health status of a system component.
   /// </summary>
   /// <remarks>
   /// - Healthy: The system is operating normally.
   /// - Warnings: The system is operating but has issues that may require attention.
   /// - Errors: The system has critical issues that require immediate attention.
   /// </remarks>
    public enum HealthStatus
    {
        /// <summary>
        /// Healthy is 0, the default value; members rise with severity, so any ordinal comparison
        /// relies on this order.
        /// </summary>
        Healthy,
        Warnings,
        Errors
    }

}
