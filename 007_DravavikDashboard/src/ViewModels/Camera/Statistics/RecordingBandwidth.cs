/*
 * Charts one channel's recording bitrate over the last hour. Load clears the points, fetches the
 * recorder's info by NvrId and adds one point per hourly sample, numbered from 0. The Excel export
 * writes those points under the Minutes and Bandwidth Mbps columns.
 */
using Dravavik.Common.Contracts;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.Helper;
using Dravavik.Dashboard.Models;

namespace Dravavik.Dashboard.ViewModels.Camera.Statistics
{
    /// <summary>
    /// The channel's recording bitrate samples of the last hour, in Mbit/s.
    /// </summary>
    public class RecordingBandwidth : WidgetVm
    {
        private readonly IDashboardService _dashboardService;
        private readonly NVRDashboard _channel;
        private readonly IFileService _fileService;

        public RecordingBandwidth(IDashboardService dashboardService, NVRDashboard channel, IFileService fileService)
        {
            _dashboardService = dashboardService;
            _channel = channel;
            _fileService = fileService;
        }

        public string Header => "Recording Bandwidth";

        public override async void Load()
        {
            Clear();
            var grid = await _dashboardService.GetNVRInfo(_channel.NvrId);
            // A missing recorder, channel entry or sample list gives an empty chart instead of an
            // error.
            var samples = grid?.RecordingBitrate?.FirstOrDefault(v => v.Id == _channel.ChannelId)?.Data?.Hour?.Sampels ?? new List<float>();
            for (var i = 0; i < samples.Count; i++)
            {
                // Each sample is divided by 1024 and rounded to two places, so 2560 becomes 2.5.
                // The loop index is the x label.
                GraphInfoList.Add(new GraphInfo(i.ToString(), Math.Round(samples[i] / 1024d, 2)) { Title = "Mbps" });
            }
        }

        protected override void ExportExcel() =>
            GraphExport.SaveExcel(_fileService, $"Dashboard_Camera_{_channel.ChannelName}_Recording_Bandwidth", GraphInfoList, "Minutes", "Bandwidth Mbps");
    }
}
