/*
 * Loads and caches per-user data that the client needs after login: user accounts, user
 * permissions and system default settings. Each is published through a one-item replay subject, so
 * late subscribers still get the latest value. LoadResources fetches all three in parallel, then
 * subscribes to user configuration events so the accounts reload when they change. ClearResources
 * pushes empty or null values into the same subjects. The accounts come either from the Active
 * Directory endpoints, combined with the current user's role ids, or from the plain users
 * endpoint, depending on the auth service. The class also builds static file URLs and forwards a
 * few standalone requests, such as audit logs, free-space queries and two-way audio lock calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Dravavik.Common.Constants;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;
using Prism.Ioc;
using CT = System.Threading.CancellationToken;

namespace Dravavik.Common.Services;

public class GenericService : IGenericService
{
    private IWebApiClient _webApiClient;
    private IAuthService _authService;
    private INotificationService _notificationService;
    private readonly ReplaySubject<List<UserAccount>> _userAccounts;
    private IReadOnlyList<UserAccount> _userAccountList;
    private readonly ReplaySubject<UserPermissions> _userPermissions;
    private readonly ReplaySubject<SystemDefaultSettings> _cachedDefaultSettings;

    public GenericService(IWebApiClient webApiClient,IAuthService authService)
    {
        _webApiClient = webApiClient;
        _authService = authService;
        
        // A buffer size of 1 makes each subject replay only its most recent value to new
        // subscribers.
        _userAccounts = new ReplaySubject<List<UserAccount>>(1);
        _userPermissions = new ReplaySubject<UserPermissions>(1);
        _cachedDefaultSettings = new ReplaySubject<SystemDefaultSettings>(1);
    }

    #region Conditions Methods

    public IObservable<List<UserAccount>> UserAccounts =>
        _userAccounts.Select(v => v.Any() ? v.ToList() : v);

    public IReadOnlyList<UserAccount> UserAccountList => _userAccountList;

    public IObservable<UserPermissions> UserPermissionsStream => _userPermissions;
    public UserPermissions UserPermissions { get; private set; }

    public IObservable<SystemDefaultSettings> SystemDefaultSettingsStream => _cachedDefaultSettings;
    
    #endregion

    #region Clear Methods

    public void ClearResources()
    {
        // After clearing, subscribers see an empty account list and null permissions and settings.
        _userAccounts.OnNext(new List<UserAccount>());
        _userPermissions.OnNext(null);
        _cachedDefaultSettings.OnNext(null);
    }

    #endregion

    #region Init Methods

    public async Task LoadResources()
    {
        var resources = new [] { LoadUserAccounts(), GetUserPermissions(),LoadSystemDefaultSettings()};
        await Task.WhenAll(resources);
        
       
        
         // The notification service is resolved from the container on first use rather than
         // injected.
         _notificationService ??= ContainerLocator.Container.Resolve<INotificationService>();
         _notificationService.Subscribe(EventType.Configuration, true)
             .Where(v => v.SourceType == SourceType.User).Sample(TimeSpan.FromSeconds(1))
             .Subscribe(v =>
             {
                 LoadUserAccounts();
             });
        
        

    }

    #region LoadResources

    private async Task LoadUserAccounts()
    {
       
        List<UserAccount> data = null;
        if (_authService.IsADUser)
        {
            var adUserAccountsTask = _webApiClient.GetAsync<List<AdUserAccount>>(Template.ActiveDirectoryUsers, CT.None);
            var authRolesTasks =
                _webApiClient.GetAsync<List<AuthRole>>(string.Format(Template.ActiveDirectoryUserAuthRoles, _authService.Username),
                    CT.None);

            // Both requests run concurrently, and awaiting the finished tasks afterwards only
            // reads their results.
            await Task.WhenAll(adUserAccountsTask, authRolesTasks);

            List<AdUserAccount> adUserAccounts = await adUserAccountsTask;
            List<AuthRole> authRoles = await authRolesTasks;
            
           data = adUserAccounts?.Select(v => new UserAccount(v)).ToList();

            // The signed-in user is matched by case-insensitive user name.
            var activeDirectoryUserAccount = data?.FirstOrDefault(v => _authService.Username.EqualsIgnoreCase(v.UserName));

            if (activeDirectoryUserAccount != null)
            {
                // The admin user always gets just the admin role id. Any other matched user gets
                // the fetched role ids, or an empty array when the roles request returned null.
                activeDirectoryUserAccount.AuthorizationRoleIds = activeDirectoryUserAccount.Id != AuthConstants.AdminUserId
                    ? authRoles?.Select(v => v.Id).ToArray() ?? Enumerable.Empty<string>().ToArray()
                    : [AuthConstants.AdminRoleId];
            }

        }
        else
        {
            data = await _webApiClient.GetAsync<List<UserAccount>>(Template.Users, CT.None)
                .ConfigureAwait(false);
        }
        
        // A null response from either branch becomes an empty list, so UserAccountList is not null
        // after a load.
        _userAccountList = data ?? new List<UserAccount>();
        _userAccounts.OnNext(data ?? new List<UserAccount>());
    }

    public async Task PostAuditLog(AuditLog auditLog)
    {
        await _webApiClient.PostAsync(Template.AuditLogs, auditLog, CT.None)
            .ConfigureAwait(false);
    }
    
    #endregion
    
    private async Task GetUserPermissions()
    {
        var data = await _webApiClient.GetAsync<UserPermissions>(Template.UserPermissions, CT.None)
            .ConfigureAwait(false);

        // On a null response, the UserPermissions property and the stream both keep their previous
        // values.
        if (data != null)
        {
            UserPermissions = data;
            _userPermissions.OnNext(data);
        }
    }

    #endregion

    #region GetUrl

    public string GetStaticMapUrl(string id)
    {
        var relativePath = Template.MapFilesWithStaticUrl + $"/{id}" + "?{1}";
        return _webApiClient.GetUrl(relativePath);
    }

    public string GetImageUrl(string userProfileImagePath)
    {
        var relativePath = Template.PartnerFilesWithStaticUrl + $"&filename={userProfileImagePath}";
        return _webApiClient.GetUrl(relativePath);
    }

    public string GetFRUrl(string userProfileImagePath, DateTime dateTime)
    {
        var relativePath = Template.PartnerFilesWithStaticUrl + $"&filename={userProfileImagePath}" + $"&tm={dateTime}";
        return _webApiClient.GetUrl(relativePath);
    }

    public async Task<long> DestinationRequiredFreeSpace()
    {
        // This can be a const because Template.ExportMedia is a compile-time constant string.
        const string path = Template.ExportMedia + "/destination-requiredFreeSpaceSize";
        return await _webApiClient.GetAsync<long>(path, CT.None).ConfigureAwait(false);
    }

    #endregion
    private async Task LoadSystemDefaultSettings()
    {
        var path = Template.SystemDefaultSettings;

        var data = await _webApiClient.GetAsync<SystemDefaultSettings>(path, CT.None).ConfigureAwait(false);

        if (data != null)
        {
            _cachedDefaultSettings.OnNext(data);
        }
    }
    
    #region Two-Way Audio
    public async Task<bool> AcquireAudioLock(TWAPayload payload)
    {
        // Acquire and release have identical bodies and post to the same endpoint, so only the
        // caller's payload distinguishes the two requests.
        return await _webApiClient.PostAsync<TWAPayload>(Template.TwoWayAudio, payload, CT.None).ConfigureAwait(false);
    }

    public async Task<bool> ReleaseAudioLock(TWAPayload payload)
    {
        return await _webApiClient.PostAsync<TWAPayload>(Template.TwoWayAudio, payload, CT.None).ConfigureAwait(false);
    }
    #endregion
}
