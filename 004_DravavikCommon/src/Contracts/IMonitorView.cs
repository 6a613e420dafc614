/*
 * Describes a monitor view with its identifiers, alarm flag, monitor number, and a request and
 * response for monitor info.
 */
using System;
using Dravavik.Common.Models.App;

namespace Dravavik.Common.Contracts
{
    public interface IMonitorView
    {
        /// <summary>
        /// ViewId is read-only, while the Guid Id further down can also be set.
        /// </summary>
        Guid ViewId { get; }
        MonitorInfoRequest GetMonitorInfo(string LayoutId);
        bool IsAlarmView { get; }
        int MonitorId { get; }
        MonitorInfoResponse MonitorInfoResponse { get; }
        Guid Id { get; set; }
    }
}
