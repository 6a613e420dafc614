/*
 * Recording-server page of the dashboard. It builds a summary tile fed by the NVR health stream
 * and two child panels, health monitoring and statistics, and loads both each time the page is
 * selected. Disposal and logout are passed on to the children and the tile.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.Models;
using Dravavik.Dashboard.ViewModels.Home;
using Dravavik.Dashboard.ViewModels.RecordingServer.Health;
using Dravavik.Dashboard.ViewModels.RecordingServer.Statistics;

namespace Dravavik.Dashboard.ViewModels.RecordingServer;

public class NvrVm : ContentVm
{
    private ICommand _navigateToDeviceCommand;
    public TileVm TileVm { get; set; }
    private List<BaseVm> _recordingServerVms;

    public NvrVm(IDashboardNotificationService dashboardNotificationService, IAuthZService authZService,
        IDashboardService dashboardService, INavigationService navigationService,
        IResourceService resourceService, INvrService nvrService, IFileService fileService,
        INotificationService notificationService, IErrorDescriptionProvider errorDescriptionProvider,
        IRecordingFailoverService recordingFailoverService, IResourceNotificationService resourceNotificationService)
    {
        // Order 3 fixes this page's position once DashboardVm sorts the permitted pages.
        Order = 3;
        DisplayName = "Recording Servers";
        ContentType = ContentType.Nvr;
        IconKey = Common.UI.Helpers.IconKeys.RecordingServersIcon;
        _notificationService = notificationService;
        TileVm = new TileVm(ContentType.Nvr, dashboardService, dashboardService.NvrHealthStream, navigationService, dashboardNotificationService, resourceService);

        RecordingServerVms = [
            new HealthMonitoringVm(dashboardNotificationService, authZService, errorDescriptionProvider,resourceService, navigationService),
            new StatisticsVm(resourceService, nvrService, authZService, dashboardService, fileService, _notificationService, dashboardNotificationService, recordingFailoverService, resourceNotificationService)
        ];
    }

    public List<BaseVm> RecordingServerVms
    {
        get => _recordingServerVms;
        set => SetProperty(ref _recordingServerVms, value);
    }

    /// <summary>
    /// Loads the children in list order, health monitoring before statistics.
    /// </summary>
    public void Load()
    {
        RecordingServerVms.ForEach(v=> v.Load());
    }

    /// <summary>
    /// Replaces the base behaviour, so OnLoad is not called. Selection loads the child panels
    /// instead, and deselection does nothing.
    /// </summary>
    protected override void OnSelectionChange()
    {
        if (IsSelected)
        {
            Load();            
        }
    }

    public ICommand NavigateToDeviceCommand => _navigateToDeviceCommand ?? (_navigateToDeviceCommand = new DelegateCommand(ExecuteNavigateToDeviceCommand));
    private void ExecuteNavigateToDeviceCommand()
    {
    }
    
    /// <summary>
    /// Children and tile are disposed before the base.
    /// </summary>
    public override void Dispose()
    {
        RecordingServerVms?.ForEach(v => v.Dispose());
        TileVm?.Dispose();
        base.Dispose();
    }
    
    protected override void OnLogout()
    {
        // The base logout runs first. The children and tile are then only cleaned up, not disposed
        // as in Dispose.
        base.OnLogout();
        RecordingServerVms?.ForEach(v=> v.CleanUp());
        TileVm.CleanUp();
    }
}
