using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.NVR;

namespace Dravavik.Mini.Services
{
    /// <summary>
    /// Generic service stub: streams stay silent, lookups return null, zero or empty strings, and
    /// load or post calls complete immediately.
    /// </summary>
    public class MiniGenericService : IGenericService
    {
        #region Streams implementation
        /// <summary>
        /// These subjects are never pushed to, so subscribers wait forever without receiving a
        /// value or a completion.
        /// </summary>
        private readonly Subject<List<UserAccount>> _userAccounts = new Subject<List<UserAccount>>();
        private readonly Subject<AppServerInfo> _appServerInfoStream = new Subject<AppServerInfo>();
        private readonly Subject<UserPermissions> _userPermissionsStream = new Subject<UserPermissions>();
        private readonly Subject<SystemDefaultSettings> _systemDefaultSettingsStream = new Subject<SystemDefaultSettings>();
        public IObservable<List<UserAccount>> UserAccounts => _userAccounts;
        public IObservable<AppServerInfo> AppServerInfoStream => _appServerInfoStream;
        public IObservable<UserPermissions> UserPermissionsStream => _userPermissionsStream;
        public IObservable<SystemDefaultSettings> SystemDefaultSettingsStream => _systemDefaultSettingsStream;
        #endregion
        /// <summary>
        /// Null permissions here, together with the silent UserPermissionsStream, mean no
        /// permission data ever arrives.
        /// </summary>
        public UserPermissions UserPermissions => null;
        public bool IsActiveDirectoryEnabled => false;
        public void ClearResources()
        {
        }
        public Task<long> DestinationRequiredFreeSpace()
        {
            // A free-space requirement of 0 bytes means any destination passes a free-space check
            // based on this value.
            return Task.FromResult(0L);
        }

        public string GetImageUrl(string userProfileImagePath)
        {
            // Empty strings instead of null let callers bind or concatenate the URL without a null
            // check, though nothing loads from it.
            return string.Empty;
        }

        public string GetStaticMapUrl(string id)
        {
            return string.Empty;
        }

        public Task<List<NvrStatistics>> LoadNvrsStatistics(string id = null)
        {
            // Callers receive null rather than an empty list, so they must check before iterating.
            return Task.FromResult<List<NvrStatistics>>(null);
        }

        public Task LoadResources()
        {
            // Task.FromResult(1) is a completed Task<int> used as a plain Task; its value is never
            // observed.
            return Task.FromResult(1);
        }

        public Task PostAuditLog(AuditLog auditLog)
        {
            return Task.FromResult(1);
        }

        public IReadOnlyList<UserAccount> UserAccountList => new List<UserAccount>();

        public string GetFRUrl(string userProfileImagePath, DateTime dateTime)
        {
            return string.Empty;
        }

        public Task<bool> AcquireAudioLock(TWAPayload payload)
        {
            return Task.FromResult(false);
        }

        public Task<bool> ReleaseAudioLock(TWAPayload payload)
        {
            return Task.FromResult(false);
        }
    }
}
