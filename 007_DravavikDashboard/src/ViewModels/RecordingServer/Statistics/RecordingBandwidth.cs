/*
 * Charts the recording bandwidth of the camera grid. Only recording-bitrate sources that have hour
 * samples are used. Their samples are added index by index into one series, and each slot is
 * divided by 1024 and rounded to two decimals. Average is the sum of the sources' hour averages,
 * scaled the same way. A null grid or list gives an empty chart and an Average of 0.
 */
using Dravavik.Common.Contracts;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.Helper;
using Dravavik.Dashboard.Models;

namespace Dravavik.Dashboard.ViewModels.RecordingServer.Statistics;

/// <summary>
/// The recorder's recording bandwidth over the last hour: the samples of all its sources added
/// slot by slot, in Mbit/s, and their average.
/// </summary>
public class RecordingBandwidth : WidgetVm
{
    private readonly IFileService _fileService;
    private readonly CameraGrid _cameraGrid;

    public RecordingBandwidth(IDashboardService dashboardService, StatisticsItemVm contentVm, IFileService fileService, CameraGrid cameraGrid)
    {
        Header = "NVR Average Recording Bandwidth";
        _fileService = fileService;
        _cameraGrid = cameraGrid;
    }

    public string Header { get; set; }

    public double Average { get; set; }

    public override void Load()
    {
        GraphInfoList.Clear();
        var sources = _cameraGrid?.RecordingBitrate?.Where(v => v.Data?.Hour?.Sampels != null).ToList() ?? new List<StatisticsPayload>();
        var slots = new List<double>();
        foreach (var samples in sources.Select(v => v.Data.Hour.Sampels))
        {
            for (var i = 0; i < samples.Count; i++)
            {
                // The slots grow to the length of the longest source, and a shorter source adds
                // only to the first slots. For example, [100, 200] and [50] give the slots [150,
                // 200].
                if (slots.Count <= i)
                {
                    slots.Add(samples[i]);
                }
                else
                {
                    slots[i] += samples[i];
                }
            }
        }
        // The sources' hour averages are summed, not averaged. For example, 1024 and 512 sum to
        // 1536, which gives 1.5.
        Average = Math.Round(sources.Sum(v => v.Data.Hour.Average) / 1024, 2);
        for (var i = 0; i < slots.Count; i++)
        {
            // Each point is labelled with its slot index ("0", "1", …), which the export heads as
            // "Minutes".
            GraphInfoList.Add(new GraphInfo(i.ToString(), Math.Round(slots[i] / 1024, 2)) { Title = "Mbps" });
        }
    }

    public override void ExecuteExportCommand(string format)
    {
        if (format == "XLS")
        {
            GraphExport.SaveExcel(_fileService, "Dashboard_NVR_Average_Recording_Bandwidth", GraphInfoList, "Minutes", "Bandwidth Mbps");
        }
    }
}
