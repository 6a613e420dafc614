/*
 * Swaps SelectedContent between a summary and a details view model. The summary's selection
 * command calls ShowDetails, which unloads the details before loading the chosen row. The details'
 * back command unloads them and returns to the summary. Load starts only the summary, because
 * details are loaded on selection. CleanUp and Dispose pass down to both children.
 */
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Dashboard.Constants;
using Dravavik.Dashboard.Contracts;

namespace Dravavik.Dashboard.ViewModels.RecordingServer.Statistics;

/// <summary>
/// Statistics tab of the recording servers: the summary of the standby servers, and the details
/// of the server chosen there, with a way back.
/// </summary>
public class StatisticsVm : BaseVm
{
    private object _selectedContent;

    public StatisticsVm(IResourceService resourceService, INvrService nvrService, IAuthZService authZService,
        IDashboardService dashboardService, IFileService fileService, INotificationService notificationService,
        IDashboardNotificationService dashboardNotificationService, IRecordingFailoverService recordingFailoverService,
        IResourceNotificationService resourceNotificationService)
    {
        Header = DashboardConstants.Statistics;
        SummaryVm = new SummaryVm(resourceService, nvrService, authZService, recordingFailoverService, resourceNotificationService)
        {
            SelectContentCommand = new DelegateCommand<StatisticsItemVm>(ShowDetails)
        };
        DetailsVm = new DetailsVm(resourceService, dashboardService, fileService, notificationService, dashboardNotificationService)
        {
            NavigateBackCommand = new DelegateCommand(ShowSummary)
        };
        // The tab starts on the summary.
        SelectedContent = SummaryVm;
    }

    public SummaryVm SummaryVm { get; }

    public DetailsVm DetailsVm { get; }

    public object SelectedContent
    {
        get => _selectedContent;
        set => SetProperty(ref _selectedContent, value);
    }

    private void ShowDetails(StatisticsItemVm item)
    {
        // A null selection is ignored and the current content stays.
        if (item == null)
        {
            return;
        }
        // The same DetailsVm instance is reused, so the previous server's details are unloaded
        // before the new row is loaded into it.
        DetailsVm.Unload();
        DetailsVm.Load(item);
        SelectedContent = DetailsVm;
    }

    private void ShowSummary()
    {
        DetailsVm.Unload();
        SelectedContent = SummaryVm;
    }

    public override void Load()
    {
        base.Load();
        SummaryVm.Load();
    }

    public override void CleanUp()
    {
        base.CleanUp();
        DetailsVm.Unload();
        SummaryVm.CleanUp();
        // After cleanup the tab reopens on the summary, even if the details were showing.
        SelectedContent = SummaryVm;
    }

    public override void Dispose()
    {
        // The children are disposed before the base class.
        DetailsVm.Dispose();
        SummaryVm.Dispose();
        base.Dispose();
    }
}
