/*
 * Provides the cyber security page of the dashboard: it builds a security tile and two tab view
 * models, one for health monitoring and one for statistics, and drives their life cycle. Selecting
 * the page loads every tab. Deselecting it unloads them, but only if they were loaded since the
 * last unload. Logout cleans up the tabs and the tile, and Dispose disposes them. The
 * `_isSelected` field is the state shared by these paths; it records whether the tabs currently
 * stand loaded.
 */
using Prism.Commands;
using System.Collections.Generic;
using System.Windows;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.Models;
using Dravavik.Dashboard.ViewModels.CyberSecurity.Health;
using Dravavik.Dashboard.ViewModels.CyberSecurity.Statistics;
using Dravavik.Dashboard.ViewModels.Home;

namespace Dravavik.Dashboard.ViewModels.CyberSecurity
{
    public class SecurityVm : ContentVm
    {
        #region  -- Variable ---------------------------------------------------
        /// <summary>
        /// True between a Load of the tabs and the next UnLoad or logout; it keeps UnLoad from
        /// reaching tabs that were never loaded.
        /// </summary>
        private bool _isSelected;
        private List<BaseVm> _tabVms;
        #endregion

        #region  -- Properties ----------------------------------------------------------
        public TileVm TileVm { get; set; }
        #endregion

        #region  -- Constructor ----------------------------------------------------------
        public SecurityVm(IDashboardNotificationService dashboardNotificationService, IResourceService resourceService ,IDashboardService dashboardService,INavigationService navigationService,
            ISecurityHealthUserService securityHealthUserService, ISecurityHealthDeviceService securityHealthDeviceService, IFileService fileService,
            IUserSettingsService userSettingsService)
        {
            Order = 6;
            DisplayName = "Cyber Security";
            ContentType = ContentType.Security;
            IconKey = IconKeys.CyberSecurityIcon;

            // The tile is fed the service's security health stream directly, so it gets its data
            // on its own rather than through the tabs.
            TileVm = new SecurityTileVm(ContentType.Security, dashboardService, dashboardService.SecurityHealthStream, navigationService,dashboardNotificationService, resourceService);

            // The list order is the order in which Load, UnLoad, CleanUp and Dispose reach the
            // tabs.
            TabVms = new List<BaseVm>
            {
                new HealthMonitoringVm(dashboardNotificationService, dashboardService, navigationService, userSettingsService,resourceService),
                new StatisticsVm(dashboardService,fileService,dashboardNotificationService),
            };
        }
       #endregion

        #region -- Logical Method --------------------------------------------------------
        /// <summary>
        /// Every tab mirrors this page's IsMasterVm whenever the page's value changes.
        /// </summary>
        protected override void OnMasterVmChange() => TabVms.ForEach(v => v.IsMasterVm = IsMasterVm);
        protected override void OnSelectionChange()
        {
            base.OnSelectionChange();

            if (IsSelected)
            {
                _isSelected = IsSelected;
                TabVms.ForEach(v => v.Load());
            }
            else
            {
                // On a deselection with nothing loaded, for example the first change after logout,
                // nothing is unloaded.
                if (_isSelected)
                {
                    _isSelected = false;
                    TabVms.ForEach(v => v.UnLoad());
                }
            }
        }
        #endregion

        protected override void OnLogout()
        {
            base.OnLogout();
            // Reset before cleanup so that a later deselection does not send UnLoad to tabs
            // already cleaned up.
            _isSelected = false;
            TabVms.ForEach(v => v.CleanUp());
            TileVm.CleanUp();
        }

        #region -- Properties --------------------------------------------------------
        public List<BaseVm> TabVms
        {
            get { return _tabVms; }
            set { SetProperty(ref _tabVms, value); }
        }
        #endregion

        #region  -- Dispose -----------------------------------------------------------
        public override void Dispose()
        {
            // The null checks let Dispose run even if construction did not finish setting the tabs
            // or the tile.
            TabVms?.ForEach(v => v.Dispose());
            TileVm?.Dispose();
            base.Dispose();
        }
        #endregion
    }
}
