/*
 * Tracks the connected app server's version and the feature set the client should offer, driven by
 * login state. When login goes from false to true, it fetches server info and upgrade file info
 * into replay subjects. The server info subject feeds ProcessVersioning. That method asks the
 * server for its features and, failing that, picks a legacy entry from the settings
 * VersioningList. On logout the replayed values become null and the features return to the
 * defaults.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

namespace Dravavik.Common.Services
{
    public class AppVersionHandler : IAppVersionHandler
    {
        public IObservable<AppServerInfo> AppServerInfoStream => _appServerInfo;
        public IObservable<List<UpgradeFilesInfo>> UpgradeFilesInfoStream => _upgradeFilesInfo;
        public IObservable<ServerFeatures> SupportedFeaturesStream => _featureSubject;

        private readonly ServerFeatures _defaultFeatures = new ServerFeatures();

        private readonly ReplaySubject<AppServerInfo> _appServerInfo =
            new ReplaySubject<AppServerInfo>(1);

        private readonly ReplaySubject<List<AppServer>> _rasAgentInfo =
            new ReplaySubject<List<AppServer>>(1);

        private readonly ReplaySubject<List<UpgradeFilesInfo>> _upgradeFilesInfo =
            new ReplaySubject<List<UpgradeFilesInfo>>(1);

        private readonly IWebApiClient _webApiClient;
        /// <summary>
        /// A behavior subject, so a subscriber gets the default features at once and the current
        /// set afterwards.
        /// </summary>
        private readonly BehaviorSubject<ServerFeatures> _featureSubject;
        private bool _isLoggedIn;
        private ISystemLogger _logger;
        private readonly IAppSettingsProvider _appSettingsProvider;

        public AppVersionHandler(IAuthService authService, IAppSettingsProvider appSettingsProvider, ILoggerFactory loggerFactory,
            IWebApiClient webApiClient)
        {
            _webApiClient = webApiClient;
            _appSettingsProvider = appSettingsProvider;
            _logger = loggerFactory.GetSystemLogger(Modules.ShellModule);
            _featureSubject = new BehaviorSubject<ServerFeatures>(_defaultFeatures);
            // Subscribed in the constructor, before any login. Every server info pushed later,
            // including the null from ClearResources, goes through ProcessVersioning.
            AppServerInfoStream.Subscribe(ProcessVersioning);
            authService.LoginStatusStream.Subscribe(async v =>
            {
                // Only transitions act. A repeated true or false only rewrites the flag.
                if (_isLoggedIn && !v)
                {
                    ClearResources();
                    _featureSubject.OnNext(_defaultFeatures);
                }
                else if (!_isLoggedIn & v)
                {
                    // Publishing the server info runs ProcessVersioning up to its first await
                    // before the upgrade file request starts.
                    await GetApplicationServerInfo();
                    await GetUpgradeFileInfo();
                }

                _isLoggedIn = v;
            });
        }

        private async Task GetApplicationServerInfo()
        {
            const string url = "/AppServer/api/v1/application-server/info";
            var response = await _webApiClient.GetAsync<AppServerInfo>(url, CancellationToken.None).ConfigureAwait(false);
            if (response != null)
            {
                _appServerInfo.OnNext(response);
            }
        }

        public async Task GetUpgradeFileInfo()
        {
            const string url = "/appserver/api/v1/upgrade-files/info";
            var response = await _webApiClient.GetAsync<List
                <UpgradeFilesInfo>>(url, CancellationToken.None).ConfigureAwait(false);
            if (response != null)
            {
                _upgradeFilesInfo.OnNext(response);
            }
        }

        public void ClearResources()
        {
            // Nulls replace the replayed values, so later subscribers see null rather than the
            // previous server's data.
            _appServerInfo.OnNext(null);
            _upgradeFilesInfo.OnNext(null);
        }

        public async void ProcessVersioning(AppServerInfo appServerInfo)
        {
            // Any exception is dropped, because an async void method has no caller to observe it.
            // This includes the one the Version constructor throws for a negative part.
            try
            {
                // The null from ClearResources, or info with no version, is ignored and leaves the
                // features unchanged.
                if (appServerInfo?.SystemVersion == null)
                {
                    return;
                }

                // Legacy matching runs only when the features endpoint gives nothing. Defaults are
                // published only when both fail.
                if (!await ProcessSupportedFeatures()
                    && !ProcessLegacyServers(appServerInfo))
                {
                    _featureSubject.OnNext(_defaultFeatures);
                }
            }
            catch (Exception)
            {
            }
        }

        private bool ProcessLegacyServers(AppServerInfo appServerInfo)
        {
            var version = GetLegacyVersion(appServerInfo.SystemVersion, false);
            if (version != null)
            {
                _featureSubject.OnNext(version.ServerFeatures);
                return true;
            }

            return false;
        }

        private Versioning GetLegacyVersion(VersionInfo systemVersion, bool specificOnly = false, bool ignoreBuildRevision = true)
        {
            var appSettings = _appSettingsProvider.AppSettings;
            var currentVersion = new Version(systemVersion.Major, systemVersion.Minor, systemVersion.Build, systemVersion.Revision);
            if (specificOnly)
            {
                // In this mode only an exact version match counts.
                return appSettings.VersioningList.FirstOrDefault(v => v.ServerVersion.CompareTo(currentVersion) == 0);
            }

            return appSettings.VersioningList.Where(v => v.ServerVersion.CompareTo(currentVersion) < 1).OrderByDescending(m => m.ServerVersion.Major)
                .ThenByDescending(mi => mi.ServerVersion.Minor)
                .ThenByDescending(b => b.ServerVersion.Build)
                .ThenByDescending(mi => mi.ServerVersion.Revision)
                .ToList()
                .FirstOrDefault();
        }

        private async Task<bool> ProcessSupportedFeatures()
        {
            try
            {
                const string url = "/AppServer/api/v1/application-server/features-info";
                var supportedFeatures = await _webApiClient.GetAsync<ServerFeatures>(url, CancellationToken.None).ConfigureAwait(false);
                // A null result returns false without publishing. A thrown error is logged and
                // also returns false.
                if (supportedFeatures != null)
                {
                    _featureSubject.OnNext(supportedFeatures);
                    return true;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error occurred while processing server features...", ex);
            }

            return false;
        }

        public async Task<bool> UpdateAdvancedLogging(AdvanceLoggingPayload model, bool start, bool isNvr)
        {
            // isNvr picks the endpoint prefix and start picks start or stop. So isNvr false with
            // start true posts to "/AppServer/api/v1/advanceLogging/start".
            var url = isNvr ?
                start ? "/nvr/api/v1/advanceLogging/start" : "/nvr/api/v1/advanceLogging/stop" :
                start ? "/AppServer/api/v1/advanceLogging/start" : "/AppServer/api/v1/advanceLogging/stop";
            return await _webApiClient.PostAsync<bool, AdvanceLoggingPayload>(url, model, CancellationToken.None, true).ConfigureAwait(false);
        }
    }
}
