using System;
using System.Linq;
using System.Reactive;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Notifications;
using SystemEvent = Dravavik.Common.Models.Notifications.SystemEvent;
using Dravavik.Configuration.Models;
using Dravavik.Common.Models.Enums;

namespace Dravavik.Configuration.Contracts
{
    /// <summary>
    /// Observable stream for configuration notifications
    /// </summary>
    public interface IConfigNotificationService
    {
        /// <summary>
        /// Subscribe to bulk operation status updates for a given operation ID
        /// </summary>
        /// <param name="id">Operation unique identifier</param>
        /// <returns>Observable stream of bulk operation system events</returns>
        IObservable<SystemEvent> SubscribeBulkOperation(Guid id);

        /// <summary>
        /// Observable stream of monitor connection events, carries both the
        /// system event and its associated monitor resource model
        /// </summary>
        IObservable<(SystemEvent Event, ResourceModel MonitorModel)> MonitorStream { get; }

        /// <summary>
        /// Observable stream of device status events filtered by device identifier.
        /// </summary>
        /// <param name="Id">Unique identifier of the target device</param>
        /// <returns>Observable stream of matching system events</returns>
        IObservable<SystemEvent> GetDeviceStatus(Guid Id);

        /// <summary>
        /// Observable stream emitting quick-setup progress notifications
        /// </summary>
        IObservable<SystemEvent> QuickStartProgress { get; }

        /// <summary>
        /// Observable stream emitting available upgrade notification
        /// </summary>
        IObservable<SystemEvent> UpgradeAvailableInfo { get; }

        /// <summary>
        /// Observable stream emitting upgrade completion notification
        /// </summary>
        IObservable<SystemEvent> UpgradeCompeleteInfo { get; }
        
        /// <summary>
        /// Observable stream emitting RAS Switch events
        /// </summary>
        IObservable<SystemEvent> RasSwitchStream { get; }

        /// <summary>
        /// Observable stream emitting Rule change events
        /// </summary>
        IObservable<SystemEvent> RuleInfoStream { get; }

        /// <summary>
        /// Direct, best-effort read of the latest RAS server connection state for the
        /// given server ID from the cached RAS component status store.
        /// Used for imperative synchronous checks where a stream subscription is not suitable.
        /// </summary>
        /// <param name="id">Unique identifier of the RAS server</param>
        /// <returns>The last known EventState for the server, or <see cref="EventState.Unknown"/> when no status is cached</returns>
        EventState GetRasServerStatus(Guid id);
        
        /// <summary>
        /// Observable stream of gateway internate update events, carries gateway correlation key.
        /// </summary>
        IObservable<GatewayNotificationModel> InternateGatewayUpdateStream { get; }
    }
}
