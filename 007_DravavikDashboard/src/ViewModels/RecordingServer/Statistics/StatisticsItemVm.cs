using Prism.Mvvm;
using Dravavik.Common.Models.NVR;
using Dravavik.Common.Models.Resources;

namespace Dravavik.Dashboard.ViewModels.RecordingServer.Statistics;

/// <summary>
/// One recording server row of the statistics summary; selecting it opens its details.
/// </summary>
public class StatisticsItemVm : BindableBase
{
    private string _status;

    public Guid NvrId { get; set; }
    public string NVR { get; set; }
    public string Type { get; set; }
    public long AllocatedSize { get; set; }
    public long AvailableSize { get; set; }
    public string AssignedChannels { get; set; }
    public string LastUptime { get; set; }
    public List<DateTime> UpTimeUtc { get; set; } = new List<DateTime>();
    public RedundantType RedundantType { get; set; }

    /// <summary>
    /// Time of the last event that set Status; older events are ignored.
    /// </summary>
    public DateTime EventTime { get; set; }

    public string Status
    {
        get => _status;
        set => SetProperty(ref _status, value);
    }

    /// <summary>
    /// A row from the server's statistics; null when there are none or they hold no storage.
    /// </summary>
    public static StatisticsItemVm GetNvrStatisticsVm(NvrStatistics data)
    {
        if (data?.RecordingStorage?.Volumes == null)
        {
            return null;
        }

        return new StatisticsItemVm { UpTimeUtc = data.UpTimeUtc ?? new List<DateTime>() };
    }
}
