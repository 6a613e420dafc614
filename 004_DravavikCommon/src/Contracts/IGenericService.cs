/*
 * Declares the shared application service for user accounts, permissions, system default settings,
 * audit logging, image and map URLs, free-space checks and audio locks. Several values come in two
 * forms: an observable that pushes updates and a property that returns the current value, such as
 * UserPermissionsStream with UserPermissions, or UserAccounts with UserAccountList. LoadResources
 * is awaited, while ClearResources returns at once.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;

namespace Dravavik.Common.Contracts
{
    public interface IGenericService
    {
        Task LoadResources();
        /// <summary>
        /// Pushes whole account lists; UserAccountList below is a read-only view that callers
        /// cannot change through this interface.
        /// </summary>
        IObservable<List<UserAccount>> UserAccounts { get; }

        IObservable<UserPermissions> UserPermissionsStream { get; }

        UserPermissions UserPermissions { get; }

        IObservable<Dravavik.Common.Models.Configuration.SystemDefaultSettings> SystemDefaultSettingsStream { get; }
        Task PostAuditLog(AuditLog auditLog);

        void ClearResources();

        IReadOnlyList<UserAccount> UserAccountList { get; }

        string GetStaticMapUrl(string id);

        string GetImageUrl(string userProfileImagePath);

        /// <summary>
        /// Unlike GetImageUrl, this also takes a DateTime, so the URL built can depend on a point
        /// in time.
        /// </summary>
        string GetFRUrl(string userProfileImagePath, DateTime dateTime);
        Task<long> DestinationRequiredFreeSpace();
        /// <summary>
        /// The bool result tells the caller whether the lock was granted, and ReleaseAudioLock
        /// takes the same TWAPayload type.
        /// </summary>
        Task<bool> AcquireAudioLock(TWAPayload payload);
        Task<bool> ReleaseAudioLock(TWAPayload payload);
    }
}
