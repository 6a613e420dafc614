/*
 * Builds a summary table of statistics for redundancy recording servers and keeps each row's
 * status text current from failover and resource events. The constructor subscribes to the server
 * stream to cache both the redundancy-only list and the full list, and also subscribes to the
 * failover stream. Load fetches statistics for every cached redundancy server in the background
 * and turns each result into a row through LoadHealthDevices. Then, on the UI dispatcher, it
 * replaces the collection, re-subscribes to per-server resource events and replays cached failover
 * events. All of these paths end in HandleRNvrNotifications or HandleRNvrStatuses, which skip
 * events older than the row's last applied event time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ReactiveUI;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.NVR;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Dashboard.Models;

namespace Dravavik.Dashboard.ViewModels.RecordingServer.Statistics;

public class SummaryVm : LocaleVm
{
    private readonly IResourceService _resourceService;
    private readonly INvrService _nvrService;
    private readonly CompositeDisposable _disposable = new();
    /// <summary>
    /// Per-server resource event subscriptions, replaced as a whole on each completed Load; kept
    /// apart from _disposable so they can be dropped without ending the constructor's
    /// subscriptions.
    /// </summary>
    private CompositeDisposable _nvrEventSubscriptions = new();
    private readonly IRecordingFailoverService _recordingFailoverService;
    private readonly IResourceNotificationService _resourceNotificationService;
    private List<Nvr> _nvrList = new();
    /// <summary>
    /// Every server from the latest emission, used to find the host of the server that a warm
    /// standby is backing up.
    /// </summary>
    private List<Nvr> _allNvrList = new();
    private ObservableCollection<StatisticsItemVm> _nvrStaticsData = new();
    private readonly Subject<object> _temp = new();



    public ObservableCollection<StatisticsItemVm> NvrStatsCollectionData
    {
        get => _nvrStaticsData;
        set => SetProperty(ref _nvrStaticsData, value);
    }

    public ICommand SelectContentCommand { get; set; }

    public SummaryVm(IResourceService resourceService, INvrService nvrService,
        IAuthZService authZService,
        IRecordingFailoverService recordingFailoverService,
        IResourceNotificationService resourceNotificationService)
    {
        _authZService = authZService;
        _resourceService = resourceService;
        _nvrService = nvrService;
        _recordingFailoverService = recordingFailoverService;
        _resourceNotificationService = resourceNotificationService;



        // Keeps only redundancy servers; Load reads this list, so it stays empty until the stream
        // has emitted at least once. The full list is kept too, for the servers a standby backs up.
        _disposable.Add(_resourceService.NvrStream.Do(s => _allNvrList = s.ToList()).Select(s => s.Where(v =>
                    v.ServerSubType == ServerSubType.RedundancyNvr)
                .ToList())
            .Subscribe(n =>
            {
                _nvrList = n.ToList();
            }));

        // Failover events are observed on the main thread because the handler changes rows bound
        // to the view.
        _disposable.Add(_recordingFailoverService.RecordingFailoverStream.ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(HandleRNvrNotifications));
    }

    /// <summary>
    /// After this, Load returns early until the server stream emits again and refills the
    /// redundancy list.
    /// </summary>
    public void CleanUp()
    {
         NvrStatsCollectionData.Clear();
        _nvrList?.Clear();
    }

    public override void Dispose()
    {
        _disposable.Dispose();
        _nvrEventSubscriptions.Dispose();
        base.Dispose();
    }

    public void Load()
    {
        try
        {
            // Nothing is loaded, and existing rows are kept, until resources exist and at least
            // one redundancy server has been seen.
            if (!_resourceService.ResourceStreamModels.Any() || !_nvrList.Any())
            {
                return;
            }

            // Cleared at once; new rows appear only when the background work posts back to the
            // dispatcher.
            NvrStatsCollectionData.Clear();

            Task.Run(async () =>
            {
                // Each statistics request is paired with its server so each result can be matched
                // to the right row.
                var tasklist = _nvrList.Select(v => (_nvrService.LoadNvrsStatistics(v.Id.ToString()), v)).ToList();

                // If any request fails, this await throws and the rest of the background work,
                // including publishing rows, does not run.
                await Task.WhenAll(tasklist.Select(b => b.Item1));

                // All tasks have already finished, so Result returns without blocking; servers
                // whose row comes back null are dropped.
                var list = tasklist.Select(async k =>
                {
                    var data = await k.Item1;
                    return LoadHealthDevices(data, k.Item2);
                }).Select(v => v.Result).Where(v => v != null).ToList();


                // If there is no current application or dispatcher, the new rows are never
                // published.
                Application.Current?.Dispatcher?.InvokeAsync(() =>
                {
                    NvrStatsCollectionData = new ObservableCollection<StatisticsItemVm>(list);
                    // The previous load's subscriptions are disposed first, so events for rows
                    // that no longer exist stop arriving.
                    _nvrEventSubscriptions.Dispose();
                    _nvrEventSubscriptions = new CompositeDisposable();
                    // Sampling keeps at most the latest NVR event per server in each 800 ms window
                    // and drops the ones in between.
                    list.ForEach(k => _nvrEventSubscriptions.Add(_resourceNotificationService.SubscribeResourceEvents(k.NvrId)
                        .Where(t => t.SourceType == SourceType.NVR)
                        .Sample(TimeSpan.FromMilliseconds(800))
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(HandleRNvrNotifications)));

                    // Cached failover events are replayed after the new rows and subscriptions
                    // exist, so each row starts from the last known failover state.
                    ProcessCachedEvent();
                });
            });
        }
        catch (Exception e)
        {

        }
    }

    /// <summary>
    /// Sets a row's status from an event. Example: a row that is not a warm standby gets an Open
    /// event; with AllocatedSize 500 it shows "Recording", with 0 it shows "Online".
    /// </summary>
    private void HandleRNvrNotifications(SystemEvent? @event)
    {
        if (@event is null)
        {
            return;
        }

        Guid rNvrId = @event.SourceId;

        var nvrstat = NvrStatsCollectionData.FirstOrDefault(v => v.NvrId == rNvrId);

        // An event with the same time as the last applied one is applied again; only strictly
        // older events are skipped.
        if (nvrstat is null || (nvrstat.EventTime > @event.Time))
        {
            return;
        }

        // The time is recorded before the status is set, even in branches below that leave the
        // status unchanged.
        nvrstat.EventTime = @event.Time;

        if (@event.EventState is EventState.Open or EventState.StandbyOpen)
        {
            if (nvrstat.RedundantType == RedundantType.WarmStandby)
            {
                // For a warm standby, the NvrId key names the server it is backing up; if the key
                // is absent, the row shows plain standby.
                var nvrId = @event.GetKeyValue("NvrId");
                if (nvrId is null)
                {
                    nvrstat.Status = "Standby";
                    return;
                }

                var rNvr = _allNvrList.FirstOrDefault(item => item.Id.ToString() == nvrId.Value);
                // If NvrId matches no known server, the status stays as it was, although EventTime
                // has already moved forward.
                if (rNvr is not null)
                {
                    nvrstat.Status = nvrstat.AllocatedSize > 0 ? "Recording  (Actively backing up NVR: " + rNvr.EndPoint.Host + ")" : "Standby";
                }
            }
            else
            {
                nvrstat.Status = nvrstat.AllocatedSize > 0 ? "Recording" : "Online";
            }
        }
        else
        {
            // A server that is not a warm standby goes Offline on any non-open state; a warm
            // standby changes only on Closed or Lost.
            if (nvrstat.RedundantType != RedundantType.WarmStandby)
            {
                nvrstat.Status = "Offline";
            }

            else if (@event.EventState == EventState.Closed)
            {
                nvrstat.Status = "Standby";
            }

            else if (@event.EventState == EventState.Lost)
            {
                nvrstat.Status = "Offline";
            }
        }
    }

    /// <summary>
    /// Returns a full row when the statistics convert, an "Offline" placeholder when they do not,
    /// and null if anything throws.
    /// </summary>
    private StatisticsItemVm? LoadHealthDevices(NvrStatistics? data, Nvr nvr)
    {
        try
        {
            var statisticsItem = StatisticsItemVm.GetNvrStatisticsVm(data!);

            // A null conversion result falls through to the placeholder row below.
            if (statisticsItem != null)
            {
                statisticsItem.NvrId = nvr.Id;
                statisticsItem.NVR = _authZService.IsAdmin ? nvr.EndPoint?.Host + " - " + nvr.Name : nvr.Name;
                statisticsItem.Type = nvr.Model;
                statisticsItem.RedundantType = nvr.RedundantType;

                // Only Recording volumes are summed, and a missing free size counts as 0. Example:
                // volumes allocated 100 and 200 with free 50 and null give 300 allocated and 50
                // available.
                foreach (var volume in data!.RecordingStorage.Volumes)
                {
                    if (volume.StorageType == StorageType.Recording)
                    {
                        statisticsItem.AllocatedSize =
                            (volume.AllocatedSize) + statisticsItem.AllocatedSize;
                        statisticsItem.AvailableSize = (volume.TotalFreeSize ?? 0) + statisticsItem.AvailableSize;
                    }
                }

                // The channel text is health-monitoring resources on this server over its video
                // plus audio inputs, for example "3 / 8".
                var CamCount = _resourceService.ResourceStreamModels.Count(v => v.NvrId == nvr.Id && v.ResourceType == ResourceType.HealthMonitoring);
                var Counts = _resourceService.ResourceStreamModels.Count(v =>
                {
                    return v.NvrId == nvr.Id && v.ResourceType is ResourceType.VideoInput or ResourceType.AudioInput;
                });


                // The latest uptime timestamp, converted to local time and formatted with the
                // system date and time formats.
                statisticsItem.LastUptime = statisticsItem.UpTimeUtc.Max().ToLocalTime().ToString(SystemDateFormat + " " + SystemTimeFormat);
                statisticsItem.AssignedChannels = CamCount + " / " + Counts;
                // This is only the starting status; later failover and resource events may
                // overwrite it.
                statisticsItem.Status = statisticsItem.AllocatedSize > 0 ? "Recording" : "Standby";


                return statisticsItem;
            }

            if (nvr != null)
            {
                var CamCount = _resourceService.ResourceStreamModels.Count(v => v.NvrId == nvr.Id && v.ResourceType == ResourceType.HealthMonitoring);
                var Counts = _resourceService.ResourceStreamModels.Count(v =>
                {
                    return v.NvrId == nvr.Id && v.ResourceType is ResourceType.VideoInput or ResourceType.AudioInput;
                });

                StatisticsItemVm statisticsItemVm = new()
                {
                    NvrId = nvr.Id,
                    NVR = _authZService.IsAdmin ? nvr.EndPoint?.Host + " - " + nvr.Name : nvr.Name,
                    Type = nvr.Model,
                    AssignedChannels = CamCount + " / " + Counts,
                    Status = "Offline",
                    RedundantType = nvr.RedundantType,
                };
                return statisticsItemVm;
            }
        }
        catch (Exception e)
        {
            // ignored
        }

        return null;
    }


    /// <summary>
    /// Replays every cached failover event so rows built by Load reflect failovers that happened
    /// before they existed.
    /// </summary>
    private void ProcessCachedEvent()
    {
        foreach (var item in _recordingFailoverService.Events)
        {
            HandleRNvrStatuses(item.Value);
        }
    }


    /// <summary>
    /// Replay handler: Open goes through the full handler, Closed becomes Standby and Lost becomes
    /// Offline whatever the redundancy type; any other state, including StandbyOpen, leaves the row
    /// unchanged.
    /// </summary>
    private void HandleRNvrStatuses(SystemEvent? @event)
    {
        if (@event is null)
        {
            return;
        }

        Guid rNvrId = @event.SourceId;

        var nvrstat = NvrStatsCollectionData.FirstOrDefault(v => v.NvrId == rNvrId);
        if (nvrstat is null || (nvrstat.EventTime > @event.Time))
        {
            return;
        }

        if (@event.EventState == EventState.Open)
        {
            HandleRNvrNotifications(@event);
            return;
        }

        if (@event.EventState == EventState.Closed)
        {
            nvrstat.Status = "Standby";
        }

        else if (@event.EventState == EventState.Lost)
        {
            nvrstat.Status = "Offline";
        }
    }
}
