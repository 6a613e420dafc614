/*
 * Hosts the health monitoring tabs: a user details view model and a device details view model,
 * both built from the injected services. The user tab is selected first. Load, UnLoad, Dispose and
 * CleanUp run the base implementation and then forward the same call to each tab. A change of the
 * master flag is copied to each tab.
 */
using System.Collections.Generic;
using Dravavik.Common.Contracts;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Dashboard.Contracts;

namespace Dravavik.Dashboard.ViewModels.CyberSecurity.Health;

internal class HealthMonitoringVm : BaseVm
{
    public HealthMonitoringVm(IDashboardNotificationService dashboardNotificationService, IDashboardService dashboardService, INavigationService navigationService, IUserSettingsService userSettingsService, IResourceService resourceService)
    {
        Header = "Health Monitoring";
        IconKey = "M27 8.5c0 .67-.55 1.214-1.227 1.214h-6.137a1.23 1.23 0 0 1-1.02-.54l-1.064-1.58-2.889 8.574A1.226 1.226 0 0 1 13.5 17h-.047a1.224 1.224 0 0 1-1.143-.92L9.649 5.554l-1.122 3.33c-.167.496-.635.83-1.163.83H1.227A1.22 1.22 0 0 1 0 8.5c0-.67.55-1.214 1.227-1.214H6.48L8.655.829a1.23 1.23 0 0 1 2.354.09l2.66 10.526 2.35-6.973a1.23 1.23 0 0 1 2.184-.29l2.09 3.103h5.48A1.22 1.22 0 0 1 27 8.499";

        // List order matters, because index 0 becomes the initial selection.
        TabVms = [
            new UserDetailsVm(dashboardNotificationService, dashboardService, navigationService, userSettingsService),
            new DeviceDetailsVm(dashboardNotificationService, dashboardService, navigationService, resourceService)
            ];
        SelectedContent = TabVms[0];
    }

    /// <summary>
    /// Keeps each tab's IsMasterVm equal to this host's value.
    /// </summary>
    protected override void OnMasterVmChange() => TabVms.ForEach(v => v.IsMasterVm = IsMasterVm);

    public override void Load()
    {
        base.Load();
        TabVms?.ForEach(vm => vm.Load());
    }

    public override void UnLoad()
    {
        base.UnLoad();
        TabVms?.ForEach(vm => vm.UnLoad());
    }

    #region TabVms

    private List<BaseVm> _tabVms;
    public List<BaseVm> TabVms
    {
        get => _tabVms;
        set => SetProperty(ref _tabVms, value);
    }

    #endregion TabVms

    #region SelectedContent

    private BaseVm _selectedContent;
    public BaseVm SelectedContent
    {
        get => _selectedContent;
        // The change callback is empty, so selecting a tab only raises the property change.
        set => SetProperty(ref _selectedContent, value, () => { });
    }

    #endregion SelectedContent

    public override void Dispose()
    {
        base.Dispose();
        TabVms?.ForEach(v => v.Dispose());
    }

    public override void CleanUp()
    {
        base.CleanUp();
        TabVms?.ForEach(v => v.CleanUp());
    }
}
