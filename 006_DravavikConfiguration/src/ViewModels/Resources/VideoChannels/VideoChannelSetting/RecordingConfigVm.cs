/*
 * Backs the editor for one recording plan of a video channel: LoadModel fills it from a saved Plan
 * or from defaults, the user picks schedule, mode, stream and event conditions, and GetModel turns
 * those values back into a Plan. Schedules are shared with other editors through ScheduleManager,
 * whose _scheduleMap ties each schedule id to the _id of the instance holding it. The visible list
 * holds only free schedules and the ones this instance holds, and is rebuilt when locks change.
 * Selecting a schedule exchanges the lock and Dispose releases it. RegisterProp snapshots values
 * for change tracking, and ValidateError flags incomplete plans.
 */
using DynamicData;
using Newtonsoft.Json;
using Prism.Commands;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Dravavik.Common.Constants;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.Services;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.Common;
using Dravavik.Configuration.ViewModels.Resources.Common;
using Dravavik.Configuration.ViewModels.Settings.Devices.Camera.Generic.RecordingSettings.Helpers;

namespace Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting
{
    /// <summary>
    /// Opt-in serialization writes only the three [JsonProperty] members: RecordingMode, ScheduleId
    /// and StreamInfo.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RecordingConfigVm : ChangeNotifier
    {
        /// <summary>
        /// Schedule held just before the latest selection, recorded by SelectedSchedule;
        /// LoadSchedule unlocks it and ResetSchedule puts it back.
        /// </summary>
        private Schedule _lastSelectedSchedule;
        private ResourceModel _resourceModel;
        private string _scheduleId;
        private Schedule _scheduleInfo;
        private ScheduleManager _scheduleManager;
        private readonly IEventService _eventService;
        /// <summary>
        /// True while LoadScheduleList rebuilds the list, and for good once Dispose runs, so
        /// SelectedSchedule and nested LoadScheduleList calls return at once instead of exchanging
        /// locks.
        /// </summary>
        private bool _skipLoad;

        public RecordingConfigVm(ScheduleManager scheduleManager, IEventService eventService)
        {
            _scheduleManager = scheduleManager;
            _eventService = eventService;
            // A lock change made by any editor rebuilds this instance's visible schedule list
            // through the handler; Dispose unsubscribes it.
            _scheduleManager.OnLockUpdate += ScheduleManager_OnLockUpdate;
            // The handler is attached to the collection instance present at construction; each
            // add, remove or clear on it resyncs IsMotion and revalidates.
            RecordingConditions.CollectionChanged += RecordingConditions_CollectionChanged;
            TrackErrors = true;
        }
        public DelegateCommand<RecordingCondition> DeleteEventConditionCommand
        {
            // Created on first use and handed to every RecordingCondition built here, so a delete
            // from any row removes it from this instance's list.
            get => _deleteEventConditionCommand ??= new DelegateCommand<RecordingCondition>(ExeDeleteEventConditionCommand);
        }

        public DelegateCommand<RecordingConfigVm> DeleteRecordingScheduleCommand { get; set; }

        public StreamInfo EventStream
        {
            get
            {
                return _eventStream;
            }

            set
            {
                SetProperty(ref _eventStream, value, nameof(EventStream));
            }
        }

        public List<StreamInfo> EventStreamList
        {
            get
            {
                return _eventStreamList;
            }

            set
            {
                SetProperty(ref _eventStreamList, value, nameof(EventStreamList));
            }
        }

        public bool IsMotion
        {
            get
            {
                return _isMotion;
            }

            set
            {
                // Toggling adds or removes this channel's motion condition through
                // OnMotionChanged.
                SetProperty(ref _isMotion, value, OnMotionChanged, nameof(IsMotion));
            }
        }

        public DelegateCommand<RecordingConfigVm> NewScheculeCommand { get; set; }

        public int PostAlarmDuration
        {
            get
            {
                return _postAlarmDuration;
            }

            set
            {
                SetProperty(ref _postAlarmDuration, value, nameof(PostAlarmDuration));
            }
        }

        public int PreAlarmDuration
        {
            get
            {
                return _preAlarmDuration;
            }

            set
            {
                SetProperty(ref _preAlarmDuration, value, nameof(PreAlarmDuration));
            }
        }

        public ObservableCollection<RecordingCondition> RecordingConditions
        {
            get
            {
                return _recordingConditions;
            }

            set
            {
                SetProperty(ref _recordingConditions, value, nameof(RecordingConditions));
            }
        }

        [JsonProperty]
        public string RecordingMode
        {
            get
            {
                return _recordingMode;
            }

            set
            {
                // Revalidates because whether conditions are required depends on the mode.
                SetProperty(ref _recordingMode, value, () => OnRecordingModeChanged(_recordingMode), nameof(RecordingMode));
            }
        }

        public List<string> RecordingModeList { get; set; }

        public List<Schedule> RecordingSchedules
        {
            get
            {
                return _recordingSchedules;
            }

            set
            {
                SetProperty(ref _recordingSchedules, value, nameof(RecordingSchedules));
            }
        }

        [JsonProperty]
        public string ScheduleId
        {
            set
            {
                _scheduleId = value;
            }

            // The serialized id is read from the selected schedule, so it is null when no schedule
            // is selected.
            get
            {
                return ScheduleInfo?.Id;
            }
        }

        public Schedule ScheduleInfo
        {
            get
            {
                return _scheduleInfo;
            }

            set
            {
                // Captures the outgoing schedule before SetProperty overwrites the field, so
                // SelectedSchedule receives the previous value, not the new one.
                Schedule sInfo = _scheduleInfo;
                SetProperty(ref _scheduleInfo, value, () => SelectedSchedule(sInfo), nameof(ScheduleInfo));
            }
        }

        [JsonProperty]
        public StreamInfo StreamInfo
        {
            get
            {
                return _streamName;
            }

            set
            {
                SetProperty(ref _streamName, value, () => OnStreamInfoChanged(_streamName), nameof(StreamInfo));
            }
        }

        public List<StreamInfo> StreamNameList { get; set; }

        public DelegateCommand<RecordingConfigVm> SpecifyEventCommand { get; internal set; }

        /// <summary>
        /// Key this instance presents to ScheduleManager when locking, unlocking and filtering
        /// schedules; each instance gets its own Guid.
        /// </summary>
        private Guid _id = Guid.NewGuid();
        private ObservableCollection<RecordingCondition> _recordingConditions = new ObservableCollection<RecordingCondition>();

        public override void Dispose()
        {
            base.Dispose();
            ClearRegistries();
            // Set before ScheduleInfo is cleared so that SelectedSchedule returns early and runs
            // no lock exchange; the schedule is unlocked explicitly just below instead.
            _skipLoad = true;
            if (ScheduleInfo != null)
                _scheduleManager.Unlock(ScheduleInfo.Id, _id);
            _scheduleManager.OnLockUpdate -= ScheduleManager_OnLockUpdate;
            RecordingConditions.CollectionChanged -= RecordingConditions_CollectionChanged;
            ScheduleInfo = null;
        }

        private void OnStreamInfoChanged(StreamInfo streamInfo)
        {
            // Only in the "Continuous & event" mode: the boost stream list is rebuilt without the
            // chosen main stream and its first entry is preselected, so main and boost stream
            // never coincide after a change.
            if (RecordingMode == "Continuous & event" && streamInfo != null)
            {
                EventStreamList = StreamNameList.Where(g => g.Id != streamInfo.Id).ToList();
                EventStream = EventStreamList.FirstOrDefault();
            }
        }

        /// <summary>
        /// Builds the Plan from the given view model, which needs a non-null ScheduleInfo and
        /// StreamInfo. Event mode fills PreAlarm and PostAlarm; "Continuous &amp; event" fills
        /// BoostProfileId and PostAlarm; Continuous fills neither alarm. For example, Event mode
        /// with PreAlarmDuration 5 writes a five-second PreAlarm through ToXmlString and leaves
        /// BoostProfileId null.
        /// </summary>
        public Plan GetModel(RecordingConfigVm v)
        {
            var recordingType = GetRecordingType(v.RecordingMode);

            return new Plan
            {
                ScheduleId = v.ScheduleInfo.Id,
                Settings = new Dravavik.Common.Models.Configuration.Settings
                {
                    Type = recordingType,
                    Data = new Data
                    {
                        ProfileId = v.StreamInfo.Id,
                        BoostProfileId = recordingType == RecordingType.BoostRecordingSettings
                        ? v.EventStream?.Id : null,
                        PreAlarm = recordingType == RecordingType.EventRecordingSettings
                        ? TimeSpan.FromSeconds(v.PreAlarmDuration).ToXmlString() : null,
                        PostAlarm = recordingType == RecordingType.ContinuesRecordingSettings
                        ? null : TimeSpan.FromSeconds(v.PostAlarmDuration).ToXmlString()
                    }
                },
                EventRecordingConditions = recordingType != RecordingType.ContinuesRecordingSettings ? GetEventRecordingSetting(
                                     v.RecordingConditions?.ToList() ?? new List<RecordingCondition>(),
                                     v.ScheduleInfo.Id) : [GetScheduleRecording(v.ScheduleInfo.Id)]
            };
        }

        private List<EventCondition> GetEventRecordingSetting(List<RecordingCondition> recordingConditions, string scheduleId)
        {
            var schedule = GetScheduleRecording(scheduleId);

            // The returned objects are the same EventCondition instances held by
            // RecordingConditions, so the SourceId rewrite below also changes them in the list.
            var events = recordingConditions.Select((v) =>
            {
                // A SourceId equal to Guid.Empty's string form is written out as null.
                if (v.EventRecordingCondition.SourceId == Guid.Empty.ToString())
                    v.EventRecordingCondition.SourceId = null;

                return v.EventRecordingCondition;
            }).ToList();

            events.Add(schedule);
            return events;
        }

        private EventCondition GetScheduleRecording(string id)
        {
            return new EventCondition
            {
                EventState = EventState.Enabled,
                EventType = EventType.ScheduleStart,
                SourceId = id,
                SourceType = SourceType.ScheduleType
            };
        }

        /// <summary>
        /// Loads a saved plan. The schedule list is built first, then selection, streams, durations
        /// and conditions, then the mode, and the change snapshot is taken last so none of these
        /// assignments count as user edits.
        /// </summary>
        internal void LoadModel(Plan v, List<VideoStream> videoStreams, IReadOnlyList<ResourceModel> resources, ResourceModel resourceModel)
        {
            _resourceModel = resourceModel;
            LoadScheduleList();

            var schedules = _scheduleManager.Schedules;
            // The match is searched in all manager schedules, not only the visible ones; the
            // setter then runs SelectedSchedule, which exchanges this instance's lock onto the
            // chosen schedule.
            ScheduleInfo = schedules.FirstOrDefault(c => v.ScheduleId == c.Id);

            RecordingModeList = ["Event", "Continuous", "Continuous & event"];


            var streamInfo = ConvertVideoStreamIntoStreamingInfo(videoStreams);

            StreamNameList = streamInfo;
            StreamInfo = streamInfo.FirstOrDefault((s) => s.Id == v.Settings.Data?.ProfileId);
            EventStreamList = streamInfo.Where(g => g.Id != v.Settings.Data?.ProfileId).ToList();
            // A new StreamInfo built from BoostProfileId rather than an entry of EventStreamList;
            // its name is null if no stream has that id.
            EventStream = new StreamInfo
            {
                Id = v.Settings.Data?.BoostProfileId,
                StreamName = streamInfo.FirstOrDefault((s) => s.Id == v.Settings.Data?.BoostProfileId)?.StreamName
            };
            // An empty PostAlarm keeps the field default of 60 seconds, and an empty PreAlarm
            // (every mode but Event saves none) that of 0. Fractions are truncated, so 90.7
            // seconds loads as 90.
            PostAlarmDuration = string.IsNullOrEmpty(v.Settings?.Data?.PostAlarm)
                ? _postAlarmDuration
                : (int)v.Settings.Data.PostAlarm.ConvertToTimeSpanFromIsoTime().TotalSeconds;
            PreAlarmDuration = string.IsNullOrEmpty(v.Settings?.Data?.PreAlarm)
                ? _preAlarmDuration
                : (int)v.Settings.Data.PreAlarm.ConvertToTimeSpanFromIsoTime().TotalSeconds;
            // ScheduleStart conditions are left out because GetModel adds the schedule condition
            // back on save.
            var recordingConditions = v.EventRecordingConditions?.Where((k) => k.EventType != EventType.ScheduleStart).Select((k) => new RecordingCondition
            {
                EventRecordingCondition = k,
                DeleteEventConditionCommand = DeleteEventConditionCommand,
                Name = GetRecordingConditionName(k, resources),
            }).ToList();

            if (recordingConditions != null && recordingConditions.Any())
            {
                RecordingConditions.AddRange(recordingConditions);
            }

            // Set after StreamInfo, so OnStreamInfoChanged ran while the mode was still unset and
            // kept the EventStream loaded from BoostProfileId.
            RecordingMode = GetRecordingMode(v.Settings.Type);
            // Only this overload and ResetChangeStatus take a change snapshot; the defaults
            // overload takes none.
            RegisterProp();
        }

        internal void LoadModel(List<VideoStream> videoStreams, ResourceModel resourceModel)
        {
            _resourceModel = resourceModel;
            var streamInfo = ConvertVideoStreamIntoStreamingInfo(videoStreams);
            LoadScheduleList();

            var schedules = _scheduleManager.Schedules;
            // Starts on the schedule whose id is ScheduleManager.SelectScheduleId, which
            // ValidateError counts as no schedule chosen, so a new plan is in error until the user
            // picks one.
            ScheduleInfo = schedules.FirstOrDefault((v) => v.Id == ScheduleManager.SelectScheduleId);
            RecordingModeList = ["Event", "Continuous", "Continuous & event"];

            // The mode is set before StreamInfo, so OnStreamInfoChanged skips the boost branch
            // here and the boost stream is chosen by the lines below.
            RecordingMode = "Continuous";
            StreamNameList = streamInfo;
            // ConvertVideoStreamIntoStreamingInfo returns an empty list rather than null, so with
            // no streams StreamInfo is null and EventStreamList is empty.
            StreamInfo = streamInfo != null ? streamInfo.FirstOrDefault() : null;
            EventStreamList = streamInfo != null ? streamInfo.Where(g => g.Id != StreamInfo.Id).ToList() : null;
            EventStream = EventStreamList?.FirstOrDefault();
        }

#pragma warning disable IDE0057 // Use range operator
        /// <summary>
        /// Names streams with a one-based index: the first stream gets index 0, ++i makes it 1,
        /// giving a name like "Stream1 - {Encoding}, 1920X1080, 25fps" and the display name
        /// "Stream1". Null input yields an empty list.
        /// </summary>
        private static List<StreamInfo> ConvertVideoStreamIntoStreamingInfo(List<VideoStream> videoStreams)
        {
            if (videoStreams != null)
            {
                return videoStreams.Select((v, i) =>
                {
                    var streamInfo = new StreamInfo
                    {
                        Id = v.Id.ToString(),
                        StreamName = $"Stream{++i} - {v.Encoding}, {v.ResolutionX}X{v.ResolutionY}, {(float)v.FPS}fps"
                    };

                    // Uses i after the increment above, so the display name matches the number in
                    // StreamName.
                    streamInfo.StreamDisplayName = $"Stream{i}";
                    return streamInfo;
                }).ToList();
            }

            return new List<StreamInfo>();
        }
#pragma warning restore IDE0057 // Use range operator

        /// <summary>
        /// Adds a newly created schedule and selects it; a null schedule or one already listed is
        /// ignored. _lastSelectedSchedule must be non-null here, as it is after SelectedSchedule
        /// handed off to NewScheculeCommand.
        /// </summary>
        internal void LoadSchedule(Schedule schedule)
        {
            if (schedule != null && !RecordingSchedules.Any((v) => v.Id == schedule.Id))
            {
                // Releases the schedule held before the new-schedule entry was picked; that path
                // skipped ExchangeLock, so this lock was still held.
                _scheduleManager.Unlock(_lastSelectedSchedule.Id, _id);
                _scheduleManager.AddSchedule(schedule);
                RecordingSchedules.Clear();
                // Assigned to the field, so no property change is raised for the list, and it now
                // holds every manager schedule, including ones locked elsewhere, until
                // LoadScheduleList runs again.
                _recordingSchedules = [.. _scheduleManager.Schedules];
                // Going through the setter runs SelectedSchedule, which locks the new schedule for
                // this instance.
                ScheduleInfo = RecordingSchedules.FirstOrDefault((s) => s.Id == schedule.Id);
            }
        }

        /// <summary>
        /// Puts back the schedule held before the last selection by writing the field directly, so
        /// SelectedSchedule does not run: no lock exchange, no validation, only a property change
        /// for the UI.
        /// </summary>
        internal void ResetSchedule()
        {
            if (_lastSelectedSchedule != null)
            {
                _scheduleInfo = _lastSelectedSchedule;
                RaisePropertyChanged(nameof(ScheduleInfo));
            }
        }

        /// <summary>
        /// The removal raises CollectionChanged, which recomputes IsMotion and revalidates.
        /// </summary>
        private void ExeDeleteEventConditionCommand(RecordingCondition eventCondition)
        {
            RecordingConditions?.Remove(eventCondition);
        }

        /// <summary>
        /// Builds a row label as source name, "- " and event name. A SourceId matching no resource,
        /// null included, falls back to an "Any ..." text; source types other than the four listed
        /// get an empty label.
        /// </summary>
        private string GetRecordingConditionName(EventCondition @event, IReadOnlyList<ResourceModel> resources)
        {
            var sourceName = resources?.FirstOrDefault(s => s.Id.ToString() == @event.SourceId)?.Name;
            var eventName = RecordingSettingsHelper.GetEventTypeName(@event.EventType, @event.EventState, @event.SourceType);

            return @event.SourceType switch
            {
                SourceType.Video => $"{sourceName ?? "Any Video Resource"}" + "- " + eventName,
                SourceType.SoundInput => $"{sourceName ?? "Any Audio Resource"}" + "- " + eventName,

                SourceType.DigitalInput => $"{sourceName ?? "Any Digital Input"}" + "- " + eventName,
                SourceType.RelayOutput => $"{sourceName ?? "Any Relay Output"}" + "- " + eventName,

                _ => string.Empty
            };
        }

        private string GetRecordingMode(RecordingType recordingType)
        {
            // Unknown types load as "Event", while GetRecordingType maps unknown or null strings
            // to Continuous; only the three listed values round-trip.
            return recordingType switch
            {
                RecordingType.ContinuesRecordingSettings => "Continuous",
                RecordingType.EventRecordingSettings => "Event",
                RecordingType.BoostRecordingSettings => "Continuous & event",
                _ => "Event"
            };
        }

        private RecordingType GetRecordingType(string recordingMode)
        {
            return recordingMode switch
            {
                "Continuous" => RecordingType.ContinuesRecordingSettings,
                "Event" => RecordingType.EventRecordingSettings,
                "Continuous & event" => RecordingType.BoostRecordingSettings,
                _ => RecordingType.ContinuesRecordingSettings
            };
        }

        /// <summary>
        /// Rebuilds the visible schedules. _skipLoad keeps the ScheduleInfo assignment below from
        /// exchanging locks and blocks re-entry from lock events raised meanwhile.
        /// </summary>
        private void LoadScheduleList()
        {
            if (_skipLoad)
                return;

            _skipLoad = true;
            var schedules = _scheduleManager.Schedules;
            var selectedSchedule = ScheduleInfo;

            // Keeps schedule ids whose map entry is null or equals this instance's _id, hiding
            // schedules locked by other editors.
            var scheduleKeys = _scheduleManager._scheduleMap.Where((v) => v.Value == null || v.Value == _id)
                                                           .Select((s) => s.Key).ToList();

            var displayOnlySchedules = schedules.Where((v) => scheduleKeys.Contains(v.Id)).ToList();

            RecordingSchedules.Clear();
            RecordingSchedules = displayOnlySchedules;

            // Restores the selection that was active before, even if it is no longer in the
            // rebuilt list.
            ScheduleInfo = selectedSchedule;
            _skipLoad = false;
        }

        /// <summary>
        /// Adds at most one motion condition for this channel's resource and removes the first
        /// match. It expects _resourceModel, which both overloads of LoadModel set.
        /// </summary>
        private void OnMotionChanged()
        {
            if (IsMotion)
            {
                RecordingConditions ??= [];

                var isrecordingCondMotion = RecordingConditions.Any((v) => v.EventRecordingCondition.EventType == EventType.MotionDetection && _resourceModel.Id.ToString() == v.EventRecordingCondition.SourceId);

                if (!isrecordingCondMotion)

                    RecordingConditions.Add(new RecordingCondition
                    {
                        EventRecordingCondition = new EventCondition
                        {
                            SourceId = _resourceModel.Id.ToString(),
                            SourceType = SourceType.Video,
                            EventType = EventType.MotionDetection,
                            EventState = EventState.Enabled
                        },
                        Name = _resourceModel.Name + " " + RecordingSettingsHelper.GetEventTypeName(EventType.MotionDetection, EventState.Enabled, SourceType.Video),
                        DeleteEventConditionCommand = DeleteEventConditionCommand
                    });
            }
            else
            {
                var motionCond = RecordingConditions?.FirstOrDefault(v => v.EventRecordingCondition.EventType == EventType.MotionDetection
                                                                        && _resourceModel.Id.ToString() == v.EventRecordingCondition.SourceId);

                if (motionCond != null)
                    RecordingConditions.Remove(motionCond);
            }
        }

        /// <summary>
        /// Keeps IsMotion in step with the list after every change, then revalidates the errors.
        /// </summary>
        private void RecordingConditions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Before LoadModel sets _resourceModel the left side is null, so a motion condition
            // whose SourceId is null matches. OnMotionChanged finds the list already consistent
            // with this value, so it neither adds nor removes anything.
            IsMotion = RecordingConditions.Any(v => v.EventRecordingCondition.EventType == EventType.MotionDetection && _resourceModel?.Id.ToString() == v.EventRecordingCondition.SourceId);
            ValidateError();
        }

        /// <summary>
        /// Snapshots the current values; each lambda reports a change against its snapshot.
        /// Pre-alarm and motion changes count only if the mode at snapshot time was Event;
        /// post-alarm changes count if it was not Continuous.
        /// </summary>
        private void RegisterProp()
        {
            // Snapshots compare schedule and stream by id, so a different object with the same id
            // does not count as a change.
            var scheduleInfoId = ScheduleInfo?.Id;
            RegisterProp(nameof(ScheduleInfo), () => ScheduleInfo?.Id != scheduleInfoId);

            var recordingMode = RecordingMode;
            RegisterProp(nameof(RecordingMode), () => !string.Equals(RecordingMode, recordingMode));

            var streamId = StreamInfo?.Id;

            RegisterProp(nameof(StreamInfo), () => !string.Equals(StreamInfo?.Id, streamId));

            var isStreamTypeEvent = string.Equals(recordingMode, "Event");

            var preAlarmDuration = PreAlarmDuration;
            // Example: loaded in Event mode with PreAlarm 5, changing it to 10 reports a change;
            // loaded in Continuous mode, the same edit reports none, even after switching to
            // Event.
            RegisterProp(nameof(PreAlarmDuration), () => isStreamTypeEvent && preAlarmDuration != PreAlarmDuration);

            var postAlarmDuration = PostAlarmDuration;
            RegisterProp(nameof(PostAlarmDuration), () => !string.Equals(recordingMode, "Continuous") && postAlarmDuration != PostAlarmDuration);

            var isMotion = IsMotion;
            RegisterProp(nameof(IsMotion), () => isStreamTypeEvent && isMotion != IsMotion);

            RegisterCollection(RecordingConditions, true);
            RegisterCollection(RecordingConditions, false);
        }

        DelegateCommand<RecordingCondition> _deleteEventConditionCommand;
        StreamInfo _eventStream;
        List<StreamInfo> _eventStreamList;
        private bool _isMotion;


        /// <summary>
        /// The base reset clears old state first, then RegisterProp re-snapshots so later
        /// comparisons start from the current values.
        /// </summary>
        public override void ResetChangeStatus()
        {
            base.ResetChangeStatus();
            RegisterProp();
            SetDirty(false);
        }

        /// <summary>
        /// Rebuilds the visible list on lock changes, except when the update concerns the fixed id
        /// below and that schedule is currently selected.
        /// </summary>
        private void ScheduleManager_OnLockUpdate(string scheduleId, bool status)
        {
            if (string.Equals(scheduleId, "00000000-0000-0000-0000-000000000001")
                && string.Equals(scheduleId, ScheduleInfo?.Id))
                return;

            LoadScheduleList();
        }

        /// <summary>
        /// Receives the schedule that was selected before. With _skipLoad set it does nothing, so
        /// loads and Dispose exchange no locks.
        /// </summary>
        private void SelectedSchedule(Schedule scheduleInfo)
        {
            if (_skipLoad)
                return;

            _lastSelectedSchedule = scheduleInfo;

            // Selecting the entry with this id hands control to NewScheculeCommand and skips the
            // lock exchange and validation; the previous lock stays held.
            if (ScheduleInfo?.Id == "00000000-0000-0000-0000-000000000000")
            {
                NewScheculeCommand?.Execute(this);
                return;
            }

            // Passes the previous id, this instance's key and the new id so ScheduleManager can
            // move the lock; either id may be null.
            _scheduleManager.ExchangeLock(scheduleInfo?.Id, _id, ScheduleInfo?.Id);

            ValidateError();
        }

        /// <summary>
        /// Example: Event mode with a chosen schedule and no conditions is in error; Continuous
        /// with the same state is not, but any mode with no schedule or the SelectScheduleId
        /// placeholder is.
        /// </summary>
        private void ValidateError()
        {
            var notSelectedSchedule = ScheduleInfo == null || ScheduleInfo.Id == ScheduleManager.SelectScheduleId;

            var requireNoRecordingConditions = RecordingMode != "Continuous" && RecordingConditions.Count == 0;
            SetError(notSelectedSchedule || requireNoRecordingConditions, false);
        }

        /// <summary>
        /// Replaces all conditions with the model's, named through the event service; null
        /// EventConditions leaves the list empty.
        /// </summary>
        public void Apply(SpecifyEventModel model)
        {
            // Clearing fires CollectionChanged, so IsMotion drops to false before the new
            // conditions are added and recomputed.
            RecordingConditions.Clear();

            var recordingConditions = model.EventConditions?.Select(v =>
            {
                return new RecordingCondition
                {
                    Name = _eventService.GetEventConditionName(v),
                    DeleteEventConditionCommand = DeleteEventConditionCommand,
                    EventRecordingCondition = v
                };
            }).ToList();

            if (recordingConditions != null && recordingConditions.Any())
            {
                RecordingConditions.AddRange(recordingConditions);
            }
        }

        /// <summary>
        /// Kept when a loaded plan has no PostAlarm; a new plan starts at 60 seconds.
        /// </summary>
        private int _postAlarmDuration = 60;
        private List<Schedule> _recordingSchedules = new List<Schedule>();
        private StreamInfo _streamName;
        private int _preAlarmDuration;
        private string _recordingMode;

        /// <summary>
        /// The argument is not used; validation reads the current RecordingMode.
        /// </summary>
        private void OnRecordingModeChanged(string recordingMode)
        {
            ValidateError();
        }
    }
}
