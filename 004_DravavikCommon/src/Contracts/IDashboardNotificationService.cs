/*
 * Exposes a stream of overall dashboard warning levels to subscribers.
 */
namespace Dravavik.Common.Contracts
{
    using Services;
    using System;

    public interface IDashboardNotificationService
    {
        IObservable<WarningType> DashboardEvents { get; }
    }
}
