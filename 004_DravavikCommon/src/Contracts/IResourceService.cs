/*
 * Defines the contract for reading and changing resource data: devices, NVRs, video and audio
 * streams, resource trees and groups, partners, monitors and bookmarks. Most collections are
 * offered twice: as an IObservable that emits lists, and as a synchronous read-only list or
 * concurrent dictionary for direct lookup. Add and Update members take batches of full models,
 * Delete members take lists of Guid ids, and the Load members are Task-returning bulk entry
 * points. Per-source queries for streaming URIs, recording sections, bookmarks, presets and aux
 * commands are mostly Task-returning, with synchronous helpers for data the caller already holds.
 */
using System.Collections.Concurrent;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Monitoring;
using Dravavik.Common.Models.NVR;
using Dravavik.Common.Models.Partners;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.Services;

namespace Dravavik.Common.Contracts;

public interface IResourceService
{
    /// <summary>
    /// Each List-typed stream in this interface emits a List per notification, so a single value
    /// can carry many models at once.
    /// </summary>
    IObservable<List<ResourceModel>> AlarmResourceStream { get; }
    /// <summary>
    /// Both device maps are settable, so assigning a new ConcurrentDictionary replaces the
    /// instance, and any caller still holding the earlier reference keeps reading the old map.
    /// </summary>
    ConcurrentDictionary<Guid, Device> AllDeviceInfo { get; set; }
    IObservable<List<AudioStream>> AudioStreamUpdates { get; }
    IObservable<Tuple<Guid, BookmarkDetails>> BookmarkUpdates { get; }
    IObservable<List<ResourceModel>> CMSResourcesStream { get; }
    ConcurrentDictionary<Guid, Device> DeviceInfo { get; set; }
    IObservable<List<Device>> DevicesStream { get; }
    /// <summary>
    /// Read-only list counterpart to DevicesStream for callers that need devices without
    /// subscribing; NvrStreamModels and ResourceStreamModels pair with their streams in the same
    /// way.
    /// </summary>
    IReadOnlyList<Device> DevicesStreamModels { get; }
    /// <summary>
    /// Unlike DevicesStream, each value wraps Device in a NotificationPayload rather than a List;
    /// NvrUpdateStream follows the same shape for Nvr.
    /// </summary>
    IObservable<NotificationPayload<Device>> DeviceUpdateStream { get; }
    IObservable<List<ResourceModel>> DigitalResources { get; }
    IObservable<List<ExternalEventListener>> ExternalEventsStream { get; }
    IReadOnlyList<ExternalPartner> ExternalPartnersList { get; }
    IObservable<List<ExternalPartner>> ExternalPartnersStream { get; }
    IObservable<List<BaseResource>> LayoutResources { get; }
    IObservable<List<MonitorInfoResponse>> MonitorInfoStream { get; }
    IObservable<List<RecordingStorage>> NvrStorageStream { get; }
    IObservable<List<Nvr>> NvrStream { get; }
    IReadOnlyList<Nvr> NvrStreamModels { get; }
    IObservable<NotificationPayload<Nvr>> NvrUpdateStream { get; }
    IObservable<List<ResourceModel>> RelayResources { get; }
    /// <summary>
    /// Emits only Guid values; GetAudioStream and GetVideoStream also take a Guid and return stream
    /// lists.
    /// </summary>
    IObservable<Guid> ResourceAudioStreamUpdates { get; }
    /// <summary>
    /// Maps one Guid to a list of Guids; the property has no setter, but IDictionary still lets
    /// callers add, remove or edit entries in the shared instance.
    /// </summary>
    IDictionary<Guid, List<Guid>> ResourceDeviceMap { get; }
    ResourceGroupModel ResourceGroupModel { get; }
    IObservable<ResourceGroupModel> ResourceGroupStream { get; }
    IObservable<List<ResourceShortcut>> ResourceShortcutStream { get; }
    IObservable<List<ResourceModel>> ResourceStream { get; }
    IReadOnlyList<ResourceModel> ResourceStreamModels { get; }
    IObservable<Guid> ResourceVideoStreamUpdates { get; }
    IObservable<List<ResourceModel>> TreeResourceStream { get; }
    IObservable<List<VaxPartnerUser>> VaxPartnerUsersStream { get; }
    IObservable<List<VideoAIServerInfo>> VideoAnalyticsIStream { get; }
    IObservable<List<VideoStream>> VideoStreamUpdates { get; }
    /// <summary>
    /// The type here is a class named ResourceStream, distinct from the ResourceStream property
    /// above, which is an IObservable&lt;List&lt;ResourceModel&gt;&gt;.
    /// </summary>
    ResourceStream ViewStream { get; }
    /// <summary>
    /// Adds and updates take full models, such as List&lt;Device&gt; here, while deletes take only
    /// Guid ids, as in DeleteDeviceStreams, DeleteNvrStream and UpdateDeleteStreams.
    /// </summary>
    void AddDeviceStreams(List<Device> v);
    void AddNvrStreams(List<Nvr> v);
    void CleanResources();
    /// <summary>
    /// Returns a List of BookmarkDetails, whereas EditBookmark and GetBookmark each return a single
    /// one.
    /// </summary>
    Task<List<BookmarkDetails>> CreateBookmark(Guid sourceId, DateTime creationTime);
    /// <summary>
    /// bookmarkAction is Create or Delete; the tuple has the same Guid and BookmarkDetails shape as
    /// the values BookmarkUpdates emits.
    /// </summary>
    Task CreateBookmarkEvent(BookmarkActions bookmarkAction, Tuple<Guid, BookmarkDetails> bookmarkDetails);
    Task DeleteBookmark(Guid bookmarkId);
    void DeleteDeviceStreams(List<Guid> res);
    void DeleteNvrStream(List<Guid> res);
    Task<BookmarkDetails> EditBookmark(Guid bookmarkId, string title, string desc);
    void EvaluateShowOnMap();
    /// <summary>
    /// The preset and preset-tour queries identify the source by string and accept a
    /// CancellationToken, while most other per-source members here take a Guid, so a caller holding
    /// a Guid must convert it.
    /// </summary>
    Task<List<PresetDetails>> Get360Presets(string sourceId, CancellationToken ct);
    AudioStreamingInfoModel GetAudioRecordingStreamInfo(RecordingStream recordingStream);
    Task<List<RecordingStream>> GetAudioRecordingStreamList(Guid sourceId);
    List<AudioStreamingInfoModel> GetAudioRecordingStreamUri(Guid sourceId, RecordingStream recordingStream);
    List<AudioStream> GetAudioStream(Guid id);
    AudioStreamingInfoModel GetAudioStreamInfo(Guid id);
    Task<AuxModel> GetAuxModel(Guid Id);
    Task<BookmarkDetails> GetBookmark(Guid bookmarkId);
    Task<List<BookmarkDetails>> GetBookmarks(Guid sourceId);
    Task<Device> GetDeviceById(Guid Id);
    /// <summary>
    /// Synchronous helpers over a RecordingSection list, such as one returned by
    /// GetRecordingSections; the nullable DateTime result type allows them to return no time.
    /// </summary>
    DateTime? GetEarliestRecordingDateTime(List<RecordingSection> recSections);
    List<Guid> GetEventReferenceData(string eventName);
    DateTime? GetLatestRecordingDateTime(List<RecordingSection> recSections);
    /// <summary>
    /// Overload pair: this one is asynchronous and takes a string source id and an end time, while
    /// the next works synchronously from sections passed in; both return a string.
    /// </summary>
    Task<string> GetLatestRecordingTime(string sourceId, DateTime endTime);
    string GetLatestRecordingTime(List<RecordingSection> recSections);
    List<StreamingInfoModel> GetLiveStreamingInfo(Guid sourceId);
    /// <summary>
    /// isForward defaults to true, and rangeFrom and rangeTo default to null, so a call with only a
    /// list and a time passes no range bounds.
    /// </summary>
    RecordingStream GetNextRecordingStreamByTime(List<RecordingStream> recordingStreamList, DateTime currentTime, bool isForward = true, DateTime? rangeFrom = null, DateTime? rangeTo = null);
    Task<Nvr> GetNvrById(Guid Id);
    Task<string> GetPlaybackFrame(string playbackFrameUrl, DateTime dateTime);
    Task<List<PresetDetails>> GetPresets(string sourceId, CancellationToken ct);
    Task<List<PTZPresetTourDetails>> GetPresetTourDetails(string sourceId, CancellationToken ct);
    Task<PTZOption> GetPTZOption(Guid sourceId);
    DateTime? GetRecordingCursorStartTime(List<RecordingSection> recSections, DateTime startTime, bool isForward = true);
    /// <summary>
    /// endTime is required and startTime is optional; minGapSeconds is 1.0 unless a value is given.
    /// </summary>
    Task<List<RecordingSection>> GetRecordingSections(string sourceId, DateTime endTime, DateTime? startTime = null, double minGapSeconds = 1.0);
    Task<RecordingStream> GetRecordingStream(Guid sourceId);
    RecordingStream GetRecordingStreamByTime(List<RecordingStream> recordingStreams, DateTime currentTime);
    StreamingInfoModel GetRecordingStreamingInfo(RecordingStream recordingStream);
    Task<List<RecordingStream>> GetRecordingStreamList(Guid sourceId);
    /// <summary>
    /// Overloads: this one takes only a RecordingStream and returns one string, while the next also
    /// takes a source Guid and returns a list of StreamingInfoModel.
    /// </summary>
    string GetRecordingStreamUri(RecordingStream recordingStream);
    List<StreamingInfoModel> GetRecordingStreamUri(Guid sourceId, RecordingStream recordingStream);
    /// <summary>
    /// The removed-channel variants take only the RecordingStream, with no source id, unlike
    /// GetRecordingStreamUri(Guid, RecordingStream) and GetAudioRecordingStreamUri.
    /// </summary>
    List<AudioStreamingInfoModel> GetRemovedChannelAudioRecStreamingUri(RecordingStream recordingStream);
    List<StreamingInfoModel> GetRemovedChannelRecStreamingUri(RecordingStream recordingStream);
    string GetStreamHttpUrl(Guid sourceId);
    VideoAIServerInfo GetVideoAnalyticsServer(Guid? videoResourceId);
    List<VideoStream> GetVideoStream(Guid id);
    Task LoadDevices(IReadOnlyList<ResourceModel> content);
    Task LoadNvrs();
    Task LoadResources(ServerFeatures serverFeatures);
    Task LoadVideoStreams();
    void RefreshResourceModelList(List<ResourceModel> resourceModels, ResourceGroupModel resourceGroupModel);
    Task SelectPTZPreset(string sourceId, string presetToken);
    Task SelectPTZPresetTour(string sourceId, string presetToken);
    /// <summary>
    /// SetAuxCommand reports its outcome only as a bool; SetAuxCommandWithResponse returns a
    /// ResponseModel that pairs a ResponseStatus with an ErrorModel for detail.
    /// </summary>
    Task<bool> SetAuxCommand(string Command, Guid Id);
    Task<ResponseModel<ResponseStatus, ErrorModel>> SetAuxCommandWithResponse(string Command, Guid Id);
    /// <summary>
    /// Pan-tilt and zoom are passed as floats, and timeOut is an optional string that defaults to
    /// null; StopVideoStreamMove needs only the source id.
    /// </summary>
    Task SetVideoStreamMove(string sourceId, float panTiltX, float panTiltY, float zoomX, string timeOut = null);
    Task StopVideoStreamMove(string sourceId);
    void UpdateChangedStreamList(List<BaseStream> streams);
    void UpdateDeleteStreams(List<Guid> streamId);
    void UpdateDeviceStreams(List<Device> v);
    void UpdateExternalEvents(List<ExternalEventListener> externalEvents);
    void UpdateExternalPartnerDetails(List<ExternalPartner> externalPartners);
    void UpdateNvrStorageStream(List<RecordingStorage> v);
    void UpdateNvrStreams(List<Nvr> res);
    void UpdatePartnerResources(List<ExternalPartner> partners, bool isDeleted = false);
    Task<bool> UpdateRelayOverrideOutputState(Guid relayId, Guid deviceId, VAXOutputOverrideModel model);
    Task<bool> UpdateRelayState(Guid relayId, RelayStateModel model);
    void UpdateResource(ResourceModel resourceModel);
    void UpdateStreamList(List<BaseStream> streams);
    void UpdateTreeResources();
}
