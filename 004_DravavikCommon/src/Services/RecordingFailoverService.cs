/*
 * Keeps the latest redundant-active NVR event per cluster id and republishes each one on
 * RecordingFailoverStream. Events is updated in Do before the subject forwards the event, so
 * subscribers see a consistent map. A null notification clears the map, and a configuration
 * Deleted event for an RNVRCluster removes that cluster's entry.
 */
using System.Collections.Concurrent;
using System.Reactive.Linq;
using System.Reactive.Subjects;

using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;
namespace Dravavik.Common.Services;

public class RecordingFailoverService : IRecordingFailoverService
{
    public IObservable<SystemEvent> RecordingFailoverStream => _recordingFailoverSubject;
    public ConcurrentDictionary<string, SystemEvent> Events { get; } = [];

    /// <summary>
    /// Seeded with null, so a subscriber first gets the latest event, or null before any has
    /// arrived.
    /// </summary>
    private readonly BehaviorSubject<SystemEvent?> _recordingFailoverSubject = new(null);

    public RecordingFailoverService(INotificationService notificationService)
    {
        notificationService.Subscribe(EventType.RedundantActive, true)
            .Where(v => v == null || v.SourceType == SourceType.NVR)
            .Do(v =>
            {
                if (v == null)
                {
                    Events.Clear();
                    return;
                }

                var sourceId = v.GetKeyValue("RNVRClusterId");
                if (sourceId != null && !string.IsNullOrWhiteSpace(sourceId.Value))
                {
                    // Only the newest event per cluster is kept.
                    Events.AddOrUpdate(
                        sourceId.Value,
                        v,
                        (key, oldValue) => v);
                }
            })
            .Subscribe(_recordingFailoverSubject);
        notificationService.Subscribe(EventType.Configuration, true)
            .Where(v => v.SourceType == SourceType.RNVRCluster)
            .Subscribe(v =>
            {
                if (v.Operation == EventOperation.Deleted)
                    Events.TryRemove(v.SourceId.ToString(), out _);
            });
    }
}
