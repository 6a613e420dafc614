/*
 * Builds the RAM chart of a recorder. Each sampling becomes a point labelled with its local hour
 * and minute, and the average of all samples, rounded up, goes into ServerRamValue. Samples arrive
 * through the constructor or through LoadData, which replaces them and reloads. Export writes the
 * chart points to Excel only when the format is "XLS".
 */
using Dravavik.Common.Contracts;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.Helper;
using Dravavik.Dashboard.Models;

namespace Dravavik.Dashboard.ViewModels.RecordingServer.Statistics;

/// <summary>
/// The recorder's RAM samples of the last hour, and their rounded-up average.
/// </summary>
public class NvrRam : WidgetVm
{
    private readonly IFileService _fileService;
    private List<DashboardSampling> _dashboardSamplings;

    public NvrRam(IDashboardService dashboardService, INotificationService notificationService, StatisticsItemVm contentVm, IFileService fileService, List<DashboardSampling> dashboardSamplings)
    {
        Header = "NVR RAM";
        _fileService = fileService;
        _dashboardSamplings = dashboardSamplings;
    }

    public string Header { get; set; }

    public double ServerRamValue { get; set; }

    public void LoadData(List<DashboardSampling> dashboardSamplings)
    {
        _dashboardSamplings = dashboardSamplings;
        Load();
    }

    public override void Load()
    {
        // The chart is cleared before the guard, so a null or empty list leaves an empty chart.
        // ServerRamValue keeps its previous value because the average is skipped.
        GraphInfoList.Clear();
        if (_dashboardSamplings == null || !_dashboardSamplings.Any())
        {
            return;
        }
        foreach (var item in _dashboardSamplings)
        {
            var dt = item.SampleTime.ToLocalTime();
            // Minutes are not zero-padded, so 9:05 local time is labelled "9:5".
            GraphInfoList.Add(new GraphInfo($"{dt.Hour}:{dt.Minute}", item.RamSampleValue) { Title = "performance" });
        }
        // Average would throw on an empty list, which the guard prevents. For example, samples
        // 40.2 and 41.1 average 40.65, shown as 41.
        ServerRamValue = Math.Ceiling(_dashboardSamplings.Average(v => v.RamSampleValue));
        // ServerRamValue is a plain auto-property, so its change is raised by hand after it is
        // set.
        RaisePropertyChanged(nameof(ServerRamValue));
    }

    public override void ExecuteExportCommand(string format)
    {
        if (format == "XLS")
        {
            GraphExport.SaveExcel(_fileService, "Dashboard_NVR_RAM", GraphInfoList, "Time(HH:MM)", "RAM Usage");
        }
    }
}
