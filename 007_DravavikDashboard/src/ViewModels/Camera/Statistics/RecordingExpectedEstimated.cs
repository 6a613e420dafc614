/*
 * Compares the days a recorder is set to keep with the days a channel's recordings span, as two
 * chart points. Load clears the list and fetches the recorder's info. It turns the retention
 * duration into days with GetDays, then measures the span from the channel's oldest to its newest
 * recording. The Excel export writes both points under the Retention and Days columns.
 */
using System.Xml;
using Dravavik.Common.Contracts;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.Helper;
using Dravavik.Dashboard.Models;

namespace Dravavik.Dashboard.ViewModels.Camera.Statistics
{
    /// <summary>
    /// The recorder's expected retention against the days the channel has recorded, both in days.
    /// </summary>
    public class RecordingExpectedEstimated : WidgetVm
    {
        private readonly IDashboardService _dashboardService;
        private readonly NVRDashboard _channel;
        private readonly IFileService _fileService;

        public RecordingExpectedEstimated(IDashboardService dashboardService, NVRDashboard channel, IFileService fileService)
        {
            _dashboardService = dashboardService;
            _channel = channel;
            _fileService = fileService;
        }

        public string Header => "Expected vs Recorded (days)";

        public override async void Load()
        {
            Clear();
            var grid = await _dashboardService.GetNVRInfo(_channel.NvrId);
            // Expected is always the first point, and it is 0 when the recorder or its storage
            // info is missing.
            GraphInfoList.Add(new GraphInfo("Expected", GetDays(grid?.RecordingStorage?.ExpectedRetention)));
            var recording = grid?.RecordingInfo?.FirstOrDefault(v => v.Key == _channel.ChannelId)?.Value;
            // Both times must be present. For example, recordings 252 hours apart give 10.5 days.
            // A missing time gives 0.
            var recorded = recording?.OldestRecordingTime != null && recording.NewestRecordingTime != null
                ? (recording.NewestRecordingTime.Value - recording.OldestRecordingTime.Value).TotalDays
                : 0;
            GraphInfoList.Add(new GraphInfo("Recorded", Math.Round(recorded, 1)));
        }

        /// <summary>
        /// Days of an xs:duration such as "P30D"; none or a malformed one gives 0.
        /// </summary>
        public static double GetDays(string duration)
        {
            try
            {
                // XmlConvert accepts only xs:duration syntax, so P1DT12H gives 1.5 days, while
                // plain 30 throws FormatException and yields 0.
                return string.IsNullOrEmpty(duration) ? 0 : XmlConvert.ToTimeSpan(duration).TotalDays;
            }
            catch (FormatException)
            {
                return 0;
            }
        }

        protected override void ExportExcel() =>
            GraphExport.SaveExcel(_fileService, $"Dashboard_Camera_{_channel.ChannelName}_Expected_Recorded", GraphInfoList, "Retention", "Days");
    }
}
