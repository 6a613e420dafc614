/*
 * Publishes server status as bool values and upgrade status as SystemEvent values.
 */
using Dravavik.Common.Models.Notifications;

namespace Dravavik.Common.Contracts
{
    public interface IServerStatusNotifier
    {
        IObservable<bool> ServerStatus { get; }
        IObservable<SystemEvent> ServerUpgradeStatus { get; }
    }
}
