using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.App.UserSettings;
using Dravavik.Common.Models.Enums;

namespace Dravavik.Bootstrapper.Services
{
    /// <summary>
    /// The user settings every settings page loads from and saves into. The local part lives on
    /// this computer (it is read before login: auto-login, cached servers); the remote part, the
    /// time zones and the server's time come from the application server after login. Each load and
    /// save is pushed on UserSettingsStream, so the pages take the saved values as their new
    /// baseline.
    /// </summary>
    public class UserSettingsService : IUserSettingsService
    {
        public const string LocalSettingsKey = "LocalSettings";
        private const string UserSettingsUrl = "/AppServer/api/v1/user-settings";
        private const string TimeZonesUrl = "/AppServer/api/v1/time-zones";
        private const string ServerTimeUrl = "/AppServer/api/v1/server-time";
        private const string ChangePasswordUrl = "/AppServer/api/v1/change-password";
        private const string DiagnosticLogsUrl = "/AppServer/api/v1/diagnostic-logs";
        private readonly IWebApiClient _webApiClient;
        private readonly ICacheService _cacheService;
        private readonly IAuthService _authService;
        private readonly BehaviorSubject<UserSettingsModel> _userSettingsSubject;
        private readonly Subject<Status> _passwordSettingsSubject = new Subject<Status>();

        public UserSettingsService(IWebApiClient webApiClient, ICacheService cacheService, IAuthService authService)
        {
            _webApiClient = webApiClient;
            _cacheService = cacheService;
            _authService = authService;
            _userSettingsSubject = new BehaviorSubject<UserSettingsModel>(new UserSettingsModel
            {
                LocalSettings = _cacheService.GetState<LocalSettings>(LocalSettingsKey) ?? new LocalSettings()
            });
        }

        public bool UseLocalTime => UserSettings?.LocalSettings?.IsLocal ?? false;

        public UserSettingsModel UserSettings
        {
            get => _userSettingsSubject.Value;
            set => _userSettingsSubject.OnNext(value);
        }

        public IObservable<UserSettingsModel> UserSettingsStream => _userSettingsSubject;

        public IObservable<Status> PassowrdSettingsStream => _passwordSettingsSubject;

        public async Task LoadResources()
        {
            var settings = UserSettings;
            settings.UserName = _authService.Username;
            settings.RemoteSettings = await _webApiClient.GetAsync<RemoteSettings>(UserSettingsUrl, CancellationToken.None).ConfigureAwait(false)
                                      ?? new RemoteSettings { Bag = new SettingsBag() };
            settings.TimeZonesDetails = await _webApiClient.GetAsync<List<TimeZoneDetails>>(TimeZonesUrl, CancellationToken.None).ConfigureAwait(false);
            settings.ServerTimeInfo = await _webApiClient.GetAsync<ServerTimeInfoModel>(ServerTimeUrl, CancellationToken.None).ConfigureAwait(false);
            _userSettingsSubject.OnNext(settings);
        }

        /// <summary>
        /// Saves the local part, then the remote bag, then a pending password change, whose result
        /// goes out on PassowrdSettingsStream after the saved settings.
        /// </summary>
        public async Task SaveUserSettings()
        {
            var settings = UserSettings;
            _cacheService.SaveState(LocalSettingsKey, settings.LocalSettings);

            if (settings.RemoteSettings?.Bag != null && _authService.IsLoggedIn)
            {
                await _webApiClient.PutAsync(UserSettingsUrl, new RemoteSettingsSave { Bag = JsonConvert.SerializeObject(settings.RemoteSettings.Bag) }, CancellationToken.None).ConfigureAwait(false);
            }

            Status? passwordStatus = null;
            if (settings.ChangePasswordModel != null)
            {
                var request = settings.ChangePasswordModel;
                settings.ChangePasswordModel = null;
                var response = await _webApiClient.PutAsyncWithErrorResponse<object, ErrorModel, ChangePasswordModel>(ChangePasswordUrl, request, CancellationToken.None).ConfigureAwait(false);
                passwordStatus = ToStatus(response?.Error);
            }

            // The settings go out first: they re-initialise the password page, which would clear
            // a password result published before them.
            _userSettingsSubject.OnNext(settings);
            if (passwordStatus != null)
                _passwordSettingsSubject.OnNext(passwordStatus.Value);
        }

        public Task<DiagnosticFileModel> GetDiagnosticLogFileName(List<Guid> ids) =>
            _webApiClient.PostAsync<DiagnosticFileModel, List<Guid>>(DiagnosticLogsUrl, ids, CancellationToken.None);

        public Task<byte[]> DownloadDiagnosticLogFile(string fileName) =>
            _webApiClient.GetByteDataAsync($"{DiagnosticLogsUrl}/{Uri.EscapeDataString(fileName)}", CancellationToken.None);

        /// <summary>
        /// No error is success; an error names its status ("Wrong Password" -> WrongPassword), and
        /// one that names none counts as a wrong password.
        /// </summary>
        private static Status ToStatus(ErrorModel error)
        {
            if (error == null)
            {
                return Status.Success;
            }

            return Enum.TryParse<Status>(error.Message?.Replace(" ", string.Empty), true, out var status) ? status : Status.WrongPassword;
        }
    }
}
