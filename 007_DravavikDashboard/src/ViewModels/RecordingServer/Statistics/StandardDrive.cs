/*
 * Lists the allocated volumes of the grid's recording storage. Each volume adds its used size to
 * GraphInfoList and its free size to FreeSpaceList, both labelled by the volume root and converted
 * from bytes to GB with two decimals. The two lists stay index-aligned, one entry per volume, and
 * only the used sizes are exported.
 */
using Dravavik.Common.Contracts;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.Helper;
using Dravavik.Dashboard.Models;

namespace Dravavik.Dashboard.ViewModels.RecordingServer.Statistics;

/// <summary>
/// The recorder's allocated drives: used and free space of each, in GB.
/// </summary>
public class StandardDrive : WidgetVm
{
    /// <summary>
    /// This is a binary gigabyte of 1024³ = 1,073,741,824 bytes.
    /// </summary>
    private const double BytesPerGb = 1024d * 1024 * 1024;
    private readonly IFileService _fileService;
    private readonly CameraGrid _cameraGrid;

    public StandardDrive(IDashboardService dashboardService, StatisticsItemVm contentVm, IFileService fileService, IResourceService resourceService, CameraGrid cameraGrid)
    {
        Header = "NVR Standard Drive";
        _fileService = fileService;
        _cameraGrid = cameraGrid;
    }

    public string Header { get; set; }

    public List<GraphInfo> FreeSpaceList { get; } = new List<GraphInfo>();

    public override void Load()
    {
        GraphInfoList.Clear();
        FreeSpaceList.Clear();
        // Unallocated volumes are skipped, and a null grid, storage or volume list adds nothing.
        foreach (var volume in _cameraGrid?.RecordingStorage?.Volumes?.Where(v => v.Allocated) ?? Enumerable.Empty<CameraGridVolume>())
        {
            GraphInfoList.Add(new GraphInfo(volume.Root, Math.Round(volume.UsedSize / BytesPerGb, 2)) { Title = "Used" });
            // A missing free size counts as 0 GB. For example, 536,870,912 free bytes show as 0.5.
            FreeSpaceList.Add(new GraphInfo(volume.Root, Math.Round((volume.TotalFreeSize ?? 0) / BytesPerGb, 2)) { Title = "Free" });
        }
    }

    /// <summary>
    /// FreeSpaceList belongs to this class, so it is cleared here alongside base.CleanUp.
    /// </summary>
    public override void CleanUp()
    {
        FreeSpaceList.Clear();
        base.CleanUp();
    }

    public override void ExecuteExportCommand(string format)
    {
        if (format == "XLS")
        {
            GraphExport.SaveExcel(_fileService, "Dashboard_NVR_Standard_Drive", GraphInfoList, "Drive", "Used GB");
        }
    }
}
