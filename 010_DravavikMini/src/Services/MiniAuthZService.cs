using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App;

namespace Dravavik.Mini.Services
{
    /// <summary>
    /// Permission set for the standalone player: every capability is switched off, so any shared
    /// module that checks these flags hides or blocks its feature.
    /// </summary>
    public class MiniAuthZService : IAuthZService
    {
        /// <summary>
        /// Nothing ever calls OnNext on this subject, so subscribers to UpdateStream never see a
        /// permission change and keep the all-false values above.
        /// </summary>
        private readonly Subject<bool> _updateSubject = new Subject<bool>();
        public IObservable<bool> UpdateStream => _updateSubject;
        public bool AllowViewOverwrite => false;
        public bool AllowMonitoring => false;
        public bool AllowDashboard => false;
        public bool AllowAlarmManagement => false;
        public bool AllowMediaExport => false;
        public bool AllowConfiguration => false;
        public bool AllowUserManagement => false;
        public bool AllowOverrideMasking => false;
        public bool AllowSearch => false;
        public bool AllowUserSettings => false;
        public bool AllowResourceGroupList => false;
        public bool AllowResourceFlatList => false;
        public bool AllowBookmark => false;
        public bool AllowCreateBookmark => false;
        public bool AllowEditAndDeleteBookmark => false;
        public bool AllowEventQuery => false;
        public bool AllowSaveQuery => false;
        public bool AllowEditAndDeleteEventQuery => false;
        public bool AllowQueryResultOnDoubleClick => false;
        public bool AllowAuditLogs => false;
        public bool AllowCreatingSnapshot => false;
        public bool AllowControlledMonitors => false;
        public bool AllowNetworkDevices => false;
        public bool AllowResources => false;
        public bool AllowSystem => false;
        public bool AllowMaintenance => false;
        public bool AllowNotSync => false;
        public bool AllowAccessList => false;
        public bool AllowAdvanced => false;
        public bool AllowPartnerResources => false;

        public bool AllowDetachWindow => false;
        public bool AllowAlarmMonitorVmdc => false;
        public bool AllowVmdcControl => false;
        public bool ApplyVmdcRestrictions => false;
        public bool AllowedAlarmHandleUser => false;
        /// <summary>
        /// Callers must handle a null licence and a null user account, because no login or licence
        /// lookup exists here.
        /// </summary>
        public LicenseInfo LicenseInfo => null;
        public UserAccount CurrentUserAccount => null;
    }
}
