/*
 * Describes one monitoring resource on a layout: its readiness, visibility, disposal and sync
 * flags, its layout cell, session id and DataFabric. It also takes VMDC messages and can produce a
 * VmdcResourcePayload. Because it extends IDisposable and IVmdcResource, every implementer must
 * also provide those members.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Dravavik.Common.Models;
using Dravavik.Common.Models.VMDC;

namespace Dravavik.Common.Contracts
{
    public interface IMonitoringResource : IDisposable, IVmdcResource
    {
        bool IsReady { get; set; }
        ICommand RemoveCommand { get; set; }
        void HandleMove();
        Guid UniqueID { get; }
        bool SyncModeOn { get; set; }
        bool AllowUserInteraction { get; set; }
        bool IsHidden { get; set; }
        /// <summary>
        /// Settable next to Dispose, so callers can read or mark the disposed state on their own.
        /// </summary>
        bool IsDisposed { get; set; }
        int LayoutCellNum { get; set; }
        bool IsVmdcResource { get; set; }
        string SessionId { get; }
        bool SkipRendering { get; }
        /// <summary>
        /// All three flags default to false, so a call with no arguments sends a plain sync
        /// notification.
        /// </summary>
        void NotifySyncState(bool minorUpdate = false, bool setActive = false, bool notifyState = false);
        DataFabric DataFabric { get; set; }
        void HandleVmdcNotifications(VmdcMessage vmdcMessage);
        void ClosePopups();
        /// <summary>
        /// Returns a task that callers can await until the content has loaded.
        /// </summary>
        Task AwaitContentLoad();
        VmdcResourcePayload GetVmdcResourcePayload();
    }
}
