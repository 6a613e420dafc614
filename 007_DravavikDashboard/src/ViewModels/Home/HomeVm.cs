/*
 * Builds the home screen's tile list from authorization flags and keeps the tiles' RunContext in
 * step with its own. Each authorization emission adds one tile per allowed area in a fixed order:
 * app server, recording servers, cameras, gateways, cyber security. Cameras and security use their
 * own tile types. Logout disposes and clears the tiles, and Dispose also ends the authorization
 * subscription.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Dashboard.Contracts;

namespace Dravavik.Dashboard.ViewModels.Home
{
    internal class HomeVm : ContentVm
    {
        /// <summary>
        /// The getter and setter share the _tileVms backing field, so after the setter runs, later
        /// tiles are added to the assigned copy.
        /// </summary>
        public List<TileVm> TileVms
        {
            get { return _tileVms; }
            set { SetProperty(ref _tileVms, value); }
        }
        List<TileVm> _tileVms=new List<TileVm>();

        IDisposable _disposable;

        public HomeVm(INavigationService navigationService, IDashboardService dashboardService, IDashboardNotificationService dashboardNotificationService, IResourceService resourceService)
        {
            Order = 1;
            DisplayName = "Home";
            ContentType = ContentType.Home;
            IconKey = Dravavik.Common.UI.Helpers.IconKeys.HomeIcon;
            _disposable = GetAuthZStream().Subscribe(s =>
            {
                if (_authZService.AllowDashboardApplicationServer)
                {
                    _tileVms.Add(new TileVm(ContentType.AppServer, dashboardService, dashboardService.AppServerHealthStream, navigationService, dashboardNotificationService, resourceService));
                }
                if (_authZService.AllowDashboardRecordingServers)
                {
                    _tileVms.Add(new TileVm(ContentType.Nvr, dashboardService, dashboardService.NvrHealthStream, navigationService, dashboardNotificationService, resourceService));
                }
                if (_authZService.AllowDashboardCameras)
                {
                    _tileVms.Add(new CameraTileVm(ContentType.Device, dashboardService, dashboardService.DeviceHealthStream, navigationService, dashboardNotificationService, resourceService));
                }
                if (_authZService.AllowDashboardInternetGateways)
                {
                    _tileVms.Add(new TileVm(ContentType.Gateway, dashboardService, dashboardService.GatewayHealthStream, navigationService, dashboardNotificationService, resourceService));
                }
                if (_authZService.AllowDashboardCyberSecurity)
                {
                    _tileVms.Add(new SecurityTileVm(ContentType.Security, dashboardService, dashboardService.SecurityHealthStream, navigationService, dashboardNotificationService, resourceService));
                }

                // Assigning a new list object gives the setter a reference that differs from the
                // current value, so bindings see a change.
                TileVms = new List<TileVm>(_tileVms);
                // Newly built tiles take the current RunContext at once rather than waiting for
                // the next change.
                TileVms.ForEach(v => v.RunContext = RunContext);
            });
        }

        public override void Dispose()
        {
            // Tiles are disposed before the authorization subscription, and the field is then
            // nulled so a second call skips it.
            TileVms.ForEach(v => v.Dispose());
            _disposable?.Dispose();
            _disposable = null;
            base.Dispose();
        }
        protected override void OnLogout()
        {
            // The authorization subscription stays alive, so the next emission builds a fresh set
            // of tiles.
            TileVms.ForEach(v => v.Dispose());
            TileVms.Clear();
            base.OnLogout();
        }
        protected override void OnRunContextChanged()
        {
            base.OnRunContextChanged();
            TileVms.ForEach(v => v.RunContext = RunContext);
        }
    }
}
