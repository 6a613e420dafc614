using System.Reactive;
using System.Reactive.Linq;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.Models.VMDC;
using Dravavik.Common.Models.Configuration;
using Dravavik.Configuration.Models;
using System.Collections.Concurrent;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.Contracts
{
    /// <summary>
    /// Defines behavior for module background services.
    /// </summary>
    internal interface IModuleService
    {
        /// <summary>
        /// Gets the configuration logger.
        /// </summary>
        ISystemLogger Logger { get; }
    }
}
