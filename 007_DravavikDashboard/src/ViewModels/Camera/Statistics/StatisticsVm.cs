/*
 * Lists the recorded camera channels and opens a details view for the one picked. Load fetches the
 * recording statistics, joins them through ToChannels with the resource and recorder lists held by
 * the resource service, and publishes the rows on the UI thread. SelectChannelCommand loads the
 * chosen channel into the shared DetailsVm, loads each of its widgets and shows the details. The
 * details' back command hides them again. CleanUp empties the rows and returns to the list.
 */
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Dashboard.Constants;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.Models;

namespace Dravavik.Dashboard.ViewModels.Camera.Statistics
{
    /// <summary>
    /// Statistics tab of the cameras: one row a recorded channel (recorder, recording state and
    /// mode, average bitrate of the last hour); a row opens the channel's details.
    /// </summary>
    public class StatisticsVm : BaseVm
    {
        private readonly IResourceService _resourceService;
        private readonly ICameraStatisticsService _cameraStatisticsService;
        private List<NVRDashboard> _channels = new List<NVRDashboard>();
        private bool _isDetailsVisible;
        private ICommand _selectChannelCommand;

        public StatisticsVm(IResourceService resourceService, IAuthZService authZService, ICameraHealthDeviceService cameraHealthDeviceService,
            ICameraStatisticsService cameraStatisticsService, IDashboardService dashboardService, IFileService fileService)
        {
            Header = DashboardConstants.Statistics;
            _resourceService = resourceService;
            _cameraStatisticsService = cameraStatisticsService;
            DetailsVm = new DetailsVm(resourceService, dashboardService, fileService)
            {
                NavigateBackCommand = new DelegateCommand(() => IsDetailsVisible = false)
            };
        }

        public DetailsVm DetailsVm { get; }

        public List<NVRDashboard> Channels
        {
            get => _channels;
            set => SetProperty(ref _channels, value);
        }

        public bool IsDetailsVisible
        {
            get => _isDetailsVisible;
            set => SetProperty(ref _isDetailsVisible, value);
        }

        /// <summary>
        /// The command is created once, on first use, and a null parameter does nothing. DetailsVm
        /// receives the channel before its widgets load and before the details become visible.
        /// </summary>
        public ICommand SelectChannelCommand => _selectChannelCommand ??= new DelegateCommand<NVRDashboard>(v =>
        {
            if (v != null)
            {
                DetailsVm.Load(v);
                DetailsVm.WidgetVms.ForEach(w => w.Load());
                IsDetailsVisible = true;
            }
        });

        public override async void Load()
        {
            var statistics = await _cameraStatisticsService.GetUserStatistics(string.Empty);
            var channels = ToChannels(statistics, _resourceService.ResourceStreamModels, _resourceService.NvrStreamModels);
            // When a dispatcher exists, the rows are set on the UI thread and awaited. Otherwise
            // they are set directly.
            if (Application.Current?.Dispatcher is { } dispatcher)
            {
                await dispatcher.InvokeAsync(() => Channels = channels);
            }
            else
            {
                Channels = channels;
            }
        }

        /// <summary>
        /// One row a recording setting of a known resource, named by the resource and its recorder,
        /// with the last recording mode and the source's average bitrate of the last hour.
        /// </summary>
        public static List<NVRDashboard> ToChannels(List<Common.Models.NVR.NvrStatistics> statistics,
            IEnumerable<Common.Models.ResourceModel> resources, IEnumerable<Common.Models.Resources.Nvr> nvrs)
        {
            // Resources are keyed by Id as text so they match the RecordingInfo keys. With
            // duplicate ids the first entry is kept instead of ToDictionary throwing. A null list
            // acts as empty.
            var resourceMap = (resources ?? Enumerable.Empty<Common.Models.ResourceModel>()).GroupBy(v => v.Id.ToString()).ToDictionary(v => v.Key, v => v.First());
            // Recorders are keyed by Id in the same way, so the first entry wins and a null list
            // acts as empty.
            var nvrMap = (nvrs ?? Enumerable.Empty<Common.Models.Resources.Nvr>()).GroupBy(v => v.Id).ToDictionary(v => v.Key, v => v.First());
            // Every recording entry of every statistics record is a candidate row, and entries
            // whose key names no known resource are dropped. For example, records with three and
            // two entries, one of them unknown, give four rows.
            return (statistics ?? new List<Common.Models.NVR.NvrStatistics>())
                .SelectMany(s => (s.RecordingInfo ?? new List<Common.Models.NVR.RecordingInfo>()).Select(r => (s, r)))
                .Where(v => resourceMap.ContainsKey(v.r.Key))
                .Select(v =>
                {
                    var resource = resourceMap[v.r.Key];
                    // A recorder missing from the map gives an empty name. A null setting gives
                    // not recording and an empty mode, and the mode shown is the list's last one.
                    // Bitrate is the hour average of the matching entry in the same statistics
                    // record, or 0. Rows sort by recorder name, then channel name, so rows without
                    // a recorder name come first.
                    return new NVRDashboard
                    {
                        ChannelId = v.r.Key,
                        ChannelName = resource.Name,
                        NvrId = resource.NvrId,
                        NvrName = nvrMap.TryGetValue(resource.NvrId, out var nvr) ? nvr.Name : string.Empty,
                        Recording = v.r.Value?.Enabled ?? false,
                        RecordingMode = v.r.Value?.Mode?.LastOrDefault() ?? string.Empty,
                        Bitrate = v.s.RecordingBitrate?.FirstOrDefault(b => b.Id.ToString() == v.r.Key)?.Data?.Hour?.Average ?? 0
                    };
                })
                .OrderBy(v => v.NvrName).ThenBy(v => v.ChannelName)
                .ToList();
        }

        public override void CleanUp()
        {
            base.CleanUp();
            Channels = new List<NVRDashboard>();
            // The details are hidden so the tab reopens on the channel list.
            IsDetailsVisible = false;
        }
    }
}
