/*
 * Declares the dashboard notification contract: observable streams of warning types, logout events
 * and internet gateway updates, a health subscription chosen by resource category, and a
 * synchronous recording HDD lookup by NVR ID.
 */
using System;
using Dravavik.Dashboard.Models;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Dashboard.Contracts
{
    public interface IDashboardNotificationService
    {
        IObservable<WarningType> DashboardEvents { get; }
        IObservable<NotificationPayload> SubscribeHealthStatus(ResourceCategory resourceCategory);
        RecordingHDD GetRecordingHdd(Guid nvrId);
        IObservable<SystemEvent> LogoutEventStream {get;}
        IObservable<SystemEvent> InternetGatewayUpdateStream {get;}
    }
}
