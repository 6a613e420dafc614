/*
 * Builds the Cameras dashboard section. It combines a tile bound to the dashboard service's device
 * health stream with two tabs, health monitoring and statistics, and the injected services are
 * shared among them. Lifecycle events on the section are passed on to the tabs: master-view
 * changes, disposal, and logout cleanup, which also covers the tile. The tabs also load whenever
 * the section becomes selected.
 */
using System.Collections.Generic;
using System.Windows;
using Dravavik.Common.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.ViewModels.Camera.Health;
using Dravavik.Dashboard.ViewModels.Camera.Statistics;
using Dravavik.Dashboard.ViewModels.Home;

namespace Dravavik.Dashboard.ViewModels.Camera
{
    public class DeviceVm : ContentVm
    {
        private List<BaseVm> _tabVms;

        public DeviceVm(IAuthZService authZService, IErrorDescriptionProvider errorDescriptionProvider, IDashboardNotificationService dashboardNotificationService, IResourceService resourceService, IDashboardService dashboardService, INavigationService navigationService, ICameraHealthDeviceService cameraHealthDeviceService, ICameraStatisticsService cameraStatisticsService, IFileService fileService) : base()
        {
            Order = 4;
            DisplayName = "Cameras";
            // ContentType.Device is also passed to the tile, so the section and its tile refer to
            // the same content kind.
            ContentType = Dravavik.Dashboard.ViewModels.ContentType.Device;
            IconKey = IconKeys.CamerasIcon;
            TileVm = new CameraTileVm(Dravavik.Dashboard.ViewModels.ContentType.Device, dashboardService, dashboardService.DeviceHealthStream, navigationService, dashboardNotificationService, resourceService);
            // Health monitoring comes first and statistics second, and every handler below walks
            // this list in that order.
            TabVms = [ 
                new HealthMonitoringVm(dashboardNotificationService, authZService, errorDescriptionProvider, resourceService, navigationService, dashboardService),

                new StatisticsVm(resourceService, authZService, cameraHealthDeviceService, cameraStatisticsService, dashboardService, fileService)
                ];
        }

        protected override void OnMasterVmChange()
        {
            // Copies this section's current IsMasterVm onto each tab every time it changes, so the
            // tabs never hold a different value.
            TabVms.ForEach(v => v.IsMasterVm = IsMasterVm);
        }

        public List<BaseVm> TabVms
        {
            get { return _tabVms; }
            set { SetProperty(ref _tabVms, value); }
        }

        public TileVm TileVm { get; set; }

        public override void Dispose()
        {
            // Tabs are disposed before the base section, and the null check lets Dispose run even
            // when TabVms has been set to null.
            TabVms?.ForEach(v => v.Dispose());
            base.Dispose();
        }

        protected override void OnLogout()
        {
            base.OnLogout();
            // Base logout handling runs first, then each tab is cleaned up, then the tile.
            TabVms?.ForEach(v => v.CleanUp());
            TileVm.CleanUp();
        }

        protected override void OnSelectionChange()
        {
            base.OnSelectionChange();

            // Loading happens only when the section becomes selected, not when it is deselected,
            // so every re-selection reloads both tabs.
            if (IsSelected)
            {
                TabVms.ForEach(v => v.Load());
            }
        }
    }
}
