/*
 * Caches the server's resources, devices, NVRs, audio and video streams, partners and analytics
 * servers for the client. It loads them through the web API client and republishes them on Rx
 * subjects so that views stay current. LoadResources records the server features and runs the
 * loaders in parallel, and each loader pushes its result into a subject. SubscribeSelf copies the
 * latest resource, NVR, device and group values back into fields, which the synchronous getters
 * and the Add, Update and Delete handlers read and change in place. Playable URIs are built by
 * choosing a protocol from user settings and inserting encoded or encrypted credentials into the
 * stream URI. CleanResources empties the caches and publishes empty values so that subscribers
 * reset.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Web;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.App.UserSettings.Enums;
using Dravavik.Common.Models.Common;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Monitoring;
using Dravavik.Common.Models.NVR;
using Dravavik.Common.Models.Partners;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.Models.Search;
using Nvr = Dravavik.Common.Models.Resources.Nvr;
using RecordingStream = Dravavik.Common.Models.RecordingStream;
using ResourceModel = Dravavik.Common.Models.ResourceModel;
using ResourceType = Dravavik.Common.Models.ResourceType;
using VideoStream = Dravavik.Common.Models.VideoStream;

namespace Dravavik.Common.Services;

/// <summary>
/// Holds the state of one session. LoadResources and the Add, Update and Delete handlers fill the
/// caches, and CleanResources empties them. The ReplaySubject(1) fields give a late subscriber the
/// last published value at once, while the plain Subject fields reach only current subscribers.
/// </summary>
public class ResourceService : IResourceService
{
    #region Public Properties

    /// <summary>
    /// Holds every device the server returned, whatever the user's access. LoadDevices fills it,
    /// and the add, update and delete handlers keep it in step.
    /// </summary>
    public ConcurrentDictionary<Guid, Device> AllDeviceInfo { get; set; } = new();
    /// <summary>
    /// Holds only the devices the user may see. That is all of them when AllowConfigResourceAccess
    /// is set, and otherwise only the devices referenced by the loaded resources. LoadDevices
    /// refills both dictionaries only when this one is empty.
    /// </summary>
    public ConcurrentDictionary<Guid, Device> DeviceInfo { get; set; } = new();

    /// <summary>
    /// Each load, refresh and clean pushes the whole resource list here, not only the views.
    /// UpdateCachedResource also pushes it when a View-type resource changes.
    /// </summary>
    public ResourceStream ViewStream { get; } = new(ResourceType.View);

    public ResourceService(IWebApiClient webApiClient, IAuthService authService,
        IUserSettingsService userSettingsService, ILoggerFactory loggerFactory,
        IAuthZService authZService)
    {
        _webApiClient = webApiClient;
        _authService = authService;
        _userSettingsService = userSettingsService;
        _authZService = authZService;
        _logger = loggerFactory.GetSystemLogger("System");
        // This must run before any subject publishes. Otherwise the mirrored fields and the device
        // map would miss the first values, and the getters that read them would see stale or empty
        // data.
        SubscribeSelf();

        // Sample(4000 ms) passes on at most one request per 4-second period, at the end of the
        // period, and only if one arrived. For example, five LoadVideoStreams calls within the
        // same period produce a single DoLoadVideoStreams fetch. The lambda is async, so Rx does
        // not await it, and its exceptions must be caught here.
        _loadVideoResourceReqs.Sample(TimeSpan.FromMilliseconds(4000)).Subscribe(
            async _ =>
            {
                try
                {
                    // On success DoLoadVideoStreams resolves _tcs itself, which releases everyone
                    // awaiting LoadVideoStreams.
                    await DoLoadVideoStreams();
                }
                catch (Exception e)
                {
                    _logger.Error("Error while loading video streams...", e);
                    // TrySetResult is used because _tcs may already be resolved. Resolving here
                    // means LoadVideoStreams callers do not stay blocked after a failed fetch;
                    // they see normal completion, and the stream cache keeps whatever it held
                    // before the failure.
                    _tcs?.TrySetResult();
                }
            });
    }

    #endregion

    #region Public  Streams

    /// <summary>
    /// Each of these Select projections hands every subscriber its own copy of a non-empty list, so
    /// a subscriber that changes its list leaves the cached one alone. An empty list passes through
    /// as the same instance.
    /// </summary>
    public IObservable<List<ResourceModel>> AlarmResourceStream =>
        _alarmResourceStream.Select(v => v.Any() ? v.ToList() : v);

    public IObservable<Dictionary<Guid, ArchiveJob>> ArchiveTaskJobUpdated => _archiveTaskJobUpdated;
    public IObservable<List<AudioStream>> AudioStreamUpdates => _audioStreamUpdates.Select(v => v.Any() ? v.ToList() : v);

    public IObservable<Tuple<Guid, BookmarkDetails>> BookmarkUpdates => _bookmarkUpdates;

    public IObservable<List<ResourceModel>> CMSResourcesStream => _cmsResources.Select(v => v.Any() ? v.ToList() : v);


    public IObservable<List<Device>> DevicesStream => _cachedDevices.Select(v => v.Any() ? v.ToList() : v);
    /// <summary>
    /// AsReadOnly wraps the mirrored list rather than taking a snapshot. Later in-place changes by
    /// AddDeviceStreams, DeleteDeviceStreams or UpdateDeviceStreams show through until
    /// SubscribeSelf swaps in the next copy.
    /// </summary>
    public IReadOnlyList<Device> DevicesStreamModels => _devicesStreamModels?.AsReadOnly();
    public IObservable<NotificationPayload<Device>> DeviceUpdateStream => _deviceUpdates;
    public IObservable<List<ResourceModel>> DigitalResources => _digitalResources.Select(v => v.Any() ? v.ToList() : v);

    public IObservable<List<ExternalEventListener>> ExternalEventsStream =>
        _externalEvents.Select(v => v.Any() ? v.ToList() : v);

    /// <summary>
    /// This is backed by _externalPartnersList. UpdatePartnerResources extends that list in place
    /// when adding partners and replaces it with a filtered copy when deleting them.
    /// </summary>
    public IReadOnlyList<ExternalPartner> ExternalPartnersList => _externalPartnersList?.AsReadOnly();

    public IObservable<List<ExternalPartner>> ExternalPartnersStream =>
        _externalPartners.Select(v => v.Any() ? v.ToList() : v);

    public IObservable<List<BaseResource>> LayoutResources => _layoutResources.Select(v => v.Any() ? v.ToList() : v);

    public IObservable<List<MonitorInfoResponse>> MonitorInfoStream => _monitorInfoStream;

    public IObservable<List<RecordingStorage>> NvrStorageStream => _cachedNvrStorage;
    public IObservable<List<Nvr>> NvrStream => _cachedNvrs.Select(v => v.Any() ? v.ToList() : v);
    /// <summary>
    /// This is null until NvrStream has published once, because _nvrStreamModels has no
    /// initializer.
    /// </summary>
    public IReadOnlyList<Nvr> NvrStreamModels => _nvrStreamModels?.AsReadOnly();
    public IObservable<NotificationPayload<Nvr>> NvrUpdateStream => _nvrUpdates;

    public IObservable<List<ResourceModel>> RelayResources => _relayResources.Select(v => v.Any() ? v.ToList() : v);
    public IObservable<Guid> ResourceAudioStreamUpdates => _resourceAudioStreamUpdates;

    /// <summary>
    /// Until EvaluateDeviceMap has run, each read returns a new empty dictionary that is not
    /// stored, so anything written to it is lost.
    /// </summary>
    public IDictionary<Guid, List<Guid>> ResourceDeviceMap => _resourceDeviceMap ?? new Dictionary<Guid, List<Guid>>();

    public IObservable<ResourceGroupModel> ResourceGroupStream => _cachedResourcesGroup;

    public IObservable<List<ResourceShortcut>> ResourceShortcutStream => _resourceShortcuts;

    public IObservable<List<ResourceModel>> ResourceStream => _cachedResources.Select(v => v.Any() ? v.ToList() : v);

    /// <summary>
    /// This wraps the copy that SubscribeSelf received from ResourceStream, so it follows the
    /// latest _cachedResources publication, including in-place edits made by EvaluateShowOnMap.
    /// </summary>
    public IReadOnlyList<ResourceModel> ResourceStreamModels => _resourceStreamModels.AsReadOnly();

    /// <summary>
    /// Holds the last value seen on ResourceGroupStream. It becomes null again after
    /// CleanResources.
    /// </summary>
    public ResourceGroupModel ResourceGroupModel => _resourceGroupModel;

    public IObservable<Guid> ResourceVideoStreamUpdates => _resourceVideoStreamUpdates;

    public IObservable<List<VaxPartnerUser>> VaxPartnerUsersStream =>
        _vaxPartnerUsers.Select(v => v.Any() ? v.ToList() : v);

    public IObservable<List<VideoAIServerInfo>> VideoAnalyticsIStream =>
        _cachedVideoAiServers.Select(v => v.Any() ? v.ToList() : v);

    public IObservable<List<VideoStream>> VideoStreamUpdates => _videoStreamUpdates.Select(v => v.Any() ? v.ToList() : v);
    public IObservable<List<ResourceModel>> TreeResourceStream => _treeResourceStream.Select(v => v.Any() ? v.ToList() : v);

    #endregion


    public void AddDeviceStreams(List<Device> devices)
    {
        // Only users with config resource access get devices added here; for anyone else the call
        // does nothing. A restricted user's device set therefore changes only through LoadDevices
        // or the update and delete handlers.
        if (_authZService.AllowConfigResourceAccess)
        {
            // Works on the mirrored list in place. Once the list is republished, it is non-empty,
            // so SubscribeSelf receives a fresh copy of it.
            var deviceModels = _devicesStreamModels;
            // Devices whose Id is already in the list are skipped, so repeated notifications for
            // the same device add it only once. TrueForAll is true for an empty list, which means
            // every incoming device is added when the cache is empty.
            var devicesToModify = devices.Where(r => deviceModels.TrueForAll(x => x.Id != r.Id))
                .ToList();

            deviceModels.AddRange(devicesToModify);

            // Each async lambda runs synchronously up to its first await. The dictionary inserts
            // and the Added notification for every device therefore happen before ForEach returns,
            // and the awaited delay only runs afterwards.
            devicesToModify.ForEach(async k =>
            {
                try
                {
                    DeviceInfo.TryAdd(k.Id, k);
                    AllDeviceInfo.TryAdd(k.Id, k);
                    _deviceUpdates.OnNext(new NotificationPayload<Device>
                        { NotificationType = NotificationType.Added, Item = k });
                    await Task.Delay(300);
                }
                catch (Exception e)
                {
                }
            });
            // The list is republished even when no device was new, so DevicesStream subscribers
            // get a list on every permitted call.
            _cachedDevices.OnNext(deviceModels);
        }
    }

    public void AddNvrStreams(List<Nvr> res)
    {
        // This runs in the background and returns to the caller at once; the NVR fetches and
        // notifications finish later on a pool thread.
        _ = Task.Run(async () =>
        {
            // The list is read once, before the fetches start. It must already exist, which means
            // NvrStream has published at least once.
            var nvrModels = _nvrStreamModels;
            // Only NVRs whose Id is not cached are fetched, concurrently, with GetNvrById. The
            // ForEach then walks the results in input order after every fetch has finished. The
            // flag keeps _cachedNvrs from republishing when nothing was added.
            var canUpdateCachedNvrs = false;

            (await Task.WhenAll(res
                    .Where(r => nvrModels.All(x => x.Id != r.Id))
                    .Select(async r => await GetNvrById(r.Id))))
                .ToList()
                .ForEach(r =>
                {
                    try
                    {
                        // A null fetch result is skipped without a notification.
                        if (r is not null)
                        {
                            nvrModels.Add(r);
                            canUpdateCachedNvrs = true;
                            _nvrUpdates.OnNext(new NotificationPayload<Nvr>
                                { NotificationType = NotificationType.Added, Item = r });
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Error("Error while adding NVR...", e);
                    }
                });

            if (canUpdateCachedNvrs)
            {
                _cachedNvrs.OnNext(nvrModels);
            }
        });
    }

    public void CleanResources()
    {
        // The dictionaries are cleared before the empty publications, so a subscriber reacting to
        // them already sees the cleared state. Publishing empty lists also resets the mirrored
        // fields through SubscribeSelf and the device map through EvaluateDeviceMap.
        _audioStreams.Clear();
        _videoStreams.Clear();
        _eventReferenceData.Clear();
        _externalPartnersList.Clear();
        _resourceDeviceMap?.Clear();
        DeviceInfo.Clear();
        AllDeviceInfo.Clear();

        _resourceShortcuts.OnNext(new List<ResourceShortcut>());

        _cachedResources.OnNext(new List<ResourceModel>());

        _digitalResources.OnNext(new List<ResourceModel>());

        _relayResources.OnNext(new List<ResourceModel>());

        _layoutResources.OnNext(new List<BaseResource>());

        _externalPartners.OnNext(new List<ExternalPartner>());

        _externalEvents.OnNext(new List<ExternalEventListener>());

        _cmsResources.OnNext(new List<ResourceModel>());

        _cachedNvrs.OnNext(new List<Nvr>());

        _cachedNvrStorage.OnNext(new List<RecordingStorage>());

        _cachedDevices.OnNext(new List<Device>());

        // The group stream and the monitor info stream are reset with null rather than an empty
        // value, so their subscribers must accept null.
        _cachedResourcesGroup.OnNext(null);

        _videoStreamUpdates.OnNext(new List<VideoStream>());

        _vaxPartnerUsers.OnNext(new List<VaxPartnerUser>());

        _cachedVideoAiServers.OnNext(new List<VideoAIServerInfo>());

        _monitorInfoStream.OnNext(null);

        _alarmResourceStream.OnNext(new List<ResourceModel>());
        ViewStream.OnNext(new List<ResourceModel>());
        // With this cache cleared, the next GetAudioRecordingStreamList call for any source asks
        // the server again.
        _audioRecordingCache.Clear();
    }

    public async Task<List<BookmarkDetails>> CreateBookmark(Guid sourceId, DateTime creationTime)
    {
        var url = "/AppServer/api/v1/bookmark/";
        // The owner is the logged-in user taken from the auth service's login response. The time
        // is converted to UTC before sending, and the title and description are sent as null.
        var bookmarkDetails = new CreateBookmarkParam
            {
                Description = null,
                OwnerId = _authService.LoginResponse.User.UserId,
                SourceId = sourceId,
                Time = creationTime.ToUniversalTime(),
                Title = null
            };
        return await _webApiClient.PostAsync<List<BookmarkDetails>, CreateBookmarkParam>(url, bookmarkDetails,
            CancellationToken.None, false).ConfigureAwait(false);
    }

    public async Task CreateBookmarkEvent(BookmarkActions bookmarkAction,
        Tuple<Guid, BookmarkDetails> bookmarkDetails)
    {
        // The bookmark is announced on BookmarkUpdates only when the event post returns true. The
        // tuple's first item is passed through untouched.
        if (await CreateBookmarkEvent(bookmarkAction, bookmarkDetails.Item2.Id, bookmarkDetails.Item2.SourceId,
                bookmarkDetails.Item2.SourceType, bookmarkDetails.Item2.CreatedDate))
        {
            _bookmarkUpdates.OnNext(bookmarkDetails);
        }
    }

    public async Task DeleteBookmark(Guid bookmarkId)
    {
        var url = $"/AppServer/api/v1/bookmark/{bookmarkId}";
        await _webApiClient.DeleteAsync(url, CancellationToken.None).ConfigureAwait(false);
    }

    public void DeleteDeviceStreams(List<Guid> deviceIds)
    {
        // Null entries are filtered out before matching. The matches are copied with ToList first,
        // so removing them does not change the list being enumerated. Each removed device leaves
        // both dictionaries and is announced as Deleted. Ids with no match are ignored, and the
        // list is republished either way.
        var deviceModels = _devicesStreamModels;
        deviceModels.Where(k => k != null)
            .Where(r => deviceIds.Any(re => r.Id == re)).ToList()
            .ForEach(d =>
            {
                deviceModels.Remove(d);
                DeviceInfo.TryRemove(d.Id, out var v);
                AllDeviceInfo.TryRemove(d.Id, out _);
                _deviceUpdates.OnNext(new NotificationPayload<Device>
                    { NotificationType = NotificationType.Deleted, Item = d });
            });
        _cachedDevices.OnNext(deviceModels);
    }

    public void DeleteNvrStream(List<Guid> res)
    {
        // This follows the same pattern as DeleteDeviceStreams, except that there is no null
        // filter and no dictionaries are touched. The list is republished even if no Id matched.
        var nvrModels = _nvrStreamModels;
        nvrModels.Where(r => res.Any(re => r.Id == re))
            .ToList()
            .ForEach(d =>
            {
                nvrModels.Remove(d);
                _nvrUpdates.OnNext(new NotificationPayload<Nvr>
                    { NotificationType = NotificationType.Deleted, Item = d });
            });

        _cachedNvrs.OnNext(nvrModels);
    }

    public async Task<BookmarkDetails?> EditBookmark(Guid bookmarkId, string? title, string? desc)
    {
        var url = "/AppServer/api/v1/bookmark/undefined/";
        // A null description is sent as an empty string, while a null title is sent as null.
        var content = new UpdateBookmarkEventParam
        {
            Description = desc ?? string.Empty,
            Id = bookmarkId,
            Title = title
        };
        return await _webApiClient.PutAsync<BookmarkDetails, UpdateBookmarkEventParam>(url, content,
            CancellationToken.None, false).ConfigureAwait(false);
    }

    public void EvaluateShowOnMap()
    {
        // Recomputes CanShowOnMap on the mirrored resource list. No stream is republished, so
        // subscribers see the change only through the model objects they share with that list.
        EvaluateShowOnMap(_resourceStreamModels);
    }

    public async Task<List<PresetDetails>> Get360Presets(string sourceId, CancellationToken ct)
    {
        // This has the same request shape as GetPresets; only the path differs.
        var url = "/AppServer/api/v1/videos/360/" + sourceId + "/presets";
        return await DoGetPresetDetails(url, ct);
    }

    public async Task<RecordingStream> GetAudioRecordingStream(Guid sourceId)
    {
        var url = "/AppServer/api/v1/audios/" + sourceId.ToString() + "/playbacks";
        var recordingInfo = await _webApiClient.GetAsync<List<RecordingStream>>(
            url,
            CancellationToken.None).ConfigureAwait(false);
        // MaxBy picks the recording with the latest EndTime. An empty list gives null, and a null
        // response stays null.
        return recordingInfo?.MaxBy(v => v.EndTime);
    }

    public AudioStreamingInfoModel GetAudioRecordingStreamInfo(RecordingStream recordingStream)
    {
        // Credentials come from the recording itself and are encrypted. EarliestPlaybackTime is
        // the recording start converted to local time and formatted with the current culture, so
        // the text differs between machines.
        var recordingPlayerCredential = GetPlayerCredential(recordingStream.Credentials, true);
        return new AudioStreamingInfoModel
        {
            NvrServerId = recordingStream.ServerId,
            NVR_URI = GetRecordingStreamUriWithCreds(recordingStream, recordingPlayerCredential),
            EarliestPlaybackTime = recordingStream.StartTime.ToLocalTime()
                .ToString(CultureInfo.CurrentCulture)
        };
    }

    public async Task<List<RecordingStream>> GetAudioRecordingStreamList(Guid sourceId)
    {
        // A cached list is returned as the stored instance and is never refreshed until
        // CleanResources clears the cache.
        if (_audioRecordingCache.TryGetValue(sourceId, out var cachedList))
        {
            return cachedList;
        }

        var url = "/AppServer/api/v1/audios/" + sourceId.ToString() + "/playbacks";
        var recordingInfo = await _webApiClient.GetAsync<List<RecordingStream>>(
            url,
            CancellationToken.None).ConfigureAwait(false);
        // Only non-empty results are cached, so a source that has no recordings yet is queried
        // again on the next call. If two calls race, TryAdd keeps the first list stored, but each
        // caller still gets its own response.
        if (recordingInfo is { Count: > 0 })
        {
            _audioRecordingCache.TryAdd(sourceId, recordingInfo);
        }

        return recordingInfo;
    }

    public List<AudioStreamingInfoModel> GetAudioRecordingStreamUri(Guid sourceId, RecordingStream? recordingStream)
    {
        // Returns one entry per audio stream of the source that has NVR streaming info. Every
        // entry carries the same recording URI built from recordingStream and differs only in the
        // credentials of that stream's NVR. An unknown source gives an empty list; a null
        // recordingStream gives entries with an empty URI and an empty time.
        var streamList = GetAudioStream(sourceId);
        return streamList?.Select(v =>
        {
            if (v?.NvrStreamingInfo is not null)
            {
                var nvrCredentials = GetCredentials(v.NvrStreamingInfo);
                var playbackTime = recordingStream?.StartTime.ToLocalTime()
                    .ToString(CultureInfo.CurrentCulture) ?? string.Empty;
                {
                    return new AudioStreamingInfoModel
                    {
                        Id = v.Id,
                        AudioEncoding = v.Encoding,
                        BitRate = v.BitRate,
                        NvrServerId = v.NvrStreamingInfo.ServerId,
                        NVR_URI = GetRecordingStreamUriWithCreds(recordingStream, nvrCredentials),
                        EarliestPlaybackTime = playbackTime
                    };
                }
            }

            return null;
        }).Where(v => v is not null).ToList() ?? [];
    }

    public List<AudioStream> GetAudioStream(Guid id)
    {
        // Returns the cached list instance itself, or null for an unknown id, so callers share the
        // list that the update methods change.
        _audioStreams.TryGetValue(id, out var res);
        return res;
    }

    public AudioStreamingInfoModel? GetAudioStreamInfo(Guid id)
    {
        var streamList = GetAudioStream(id);

        // Only the first stream that has NVR info is used. The device URI is empty when
        // DeviceStreamingInfo is null. The result is null when the source is unknown or none of
        // its streams has NVR info.
        return streamList?.Select(v =>
        {
            if (v?.NvrStreamingInfo is not null)
            {
                var nvrCredentials = GetCredentials(v.NvrStreamingInfo);
                var deviceCredentials = GetDeviceCredentials(v.DeviceStreamingInfo);

                return new AudioStreamingInfoModel
                {
                    Id = v.Id,
                    AudioEncoding = v.Encoding,
                    BitRate = v.BitRate,
                    NvrServerId = v.NvrStreamingInfo.ServerId,
                    NVR_URI = GetLiveStreamUriWithCreds(v.NvrStreamingInfo, nvrCredentials),
                    DEVICE_URI = GetLiveStreamUriWithCreds(v.DeviceStreamingInfo, deviceCredentials)
                };
            }

            return null;
        }).FirstOrDefault(v => v is not null);
    }

    public async Task<AuxModel> GetAuxModel(Guid id)
    {
        // The Id is overwritten with the requested source id; a null response is returned as null.
        var url = $"/AppServer/api/v1/videos/{id}/auxiliary-command";
        var auxModel = await _webApiClient.GetAsync<AuxModel>(url,
            CancellationToken.None).ConfigureAwait(false);
        if (auxModel != null)
        {
            auxModel.Id = id;
        }

        return auxModel;
    }

    public async Task<BookmarkDetails> GetBookmark(Guid bookmarkId)
    {
        var url = $"/AppServer/api/v1/bookmark/{bookmarkId}";
        return await _webApiClient.GetAsync<BookmarkDetails>(url, CancellationToken.None).ConfigureAwait(false);
    }

    public async Task<List<BookmarkDetails>> GetBookmarks(Guid sourceId)
    {
        var url = $"/AppServer/api/v1/bookmark/resource/{sourceId}";
        return await _webApiClient.GetAsync<List<BookmarkDetails>>(url, CancellationToken.None).ConfigureAwait(false);
    }

    public async Task<Device> GetDeviceById(Guid id)
    {
        var url = $"/AppServer/api/v1/devices/{id}";
        return await _webApiClient.GetAsync<Device>(url, CancellationToken.None).ConfigureAwait(false);
    }

    public DateTime? GetEarliestRecordingDateTime(List<RecordingSection> recSections)
    {
        // GetRecordingSections returns null rather than an empty list, so its result can be passed
        // here without a separate emptiness check.
        if (recSections is null)
        {
            return null;
        }
        
        return recSections.Min(x=>x.EarliestRecording);
    }

    public List<Guid> GetEventReferenceData(string eventName)
    {
        // An unknown name gets a new empty list each time; a known name gets the stored list
        // itself.
        if (_eventReferenceData.TryGetValue(eventName, out var res))
        {
            return res;
        }

        return new List<Guid>();
    }

    public DateTime? GetLatestRecordingDateTime(List<RecordingSection> recSections)
    {
        if (recSections is null)
        {
            return null;
        }

        return recSections.Max(x => x.LatestRecording);
    }

    public async Task<string> GetLatestRecordingTime(string sourceId, DateTime endTime)
    {
        // Searches the 20 minutes before endTime, which is GetRecordingSections' default window
        // when startTime is null, with a 1-second minimum gap.
        var recordingSections = await GetRecordingSections(sourceId, endTime, null, 1d);
        return GetLatestRecordingTime(recordingSections);
    }

    public string GetLatestRecordingTime(List<RecordingSection> recSections)
    {
        if (recSections is null)
        {
            return null;
        }

        // LatestRecording is formatted with RecDatetimeFormat: date, a literal T, time with four
        // fractional digits, then Z. An empty list makes Max throw InvalidOperationException; only
        // a null list gives null.
        return recSections.Max(x => x.LatestRecording)
            .ToString(RecDatetimeFormat);
    }

    public List<StreamingInfoModel> GetLiveStreamingInfo(Guid sourceId)
    {
        var streamList = GetVideoStream(sourceId);
        // Builds one entry per stream of the source that has NVR info. Streams without it are
        // dropped, and an unknown source gives an empty list.
        return streamList?.Select(v =>
        {
            if (v?.NvrStreamingInfo is not null)
            {
                // NVR credentials are looked up by ServerId in the latest NvrStream value and
                // device credentials in the latest DevicesStream value. Both are encrypted by
                // default, and both fall back to the defaults in GetPlayerCredential when nothing
                // matches.
                var nvrCredentials = GetCredentials(v.NvrStreamingInfo);
                var deviceCredentials = GetDeviceCredentials(v.DeviceStreamingInfo);

                return new StreamingInfoModel
                {
                    Id = v.Id,
                    ResolutionX = v.ResolutionX,
                    ResolutionY = v.ResolutionY,
                    RecResolutionX = v.ResolutionX,
                    RecResolutionY = v.ResolutionY,
                    VideoEncoding = v.Encoding,
                    FrameRate = v.FPS,
                    NvrServerId = v.NvrStreamingInfo.ServerId,
                    NVR_URI = GetLiveStreamUriWithCreds(v.NvrStreamingInfo, nvrCredentials),
                    DEVICE_URI = GetLiveStreamUriWithCreds(v.DeviceStreamingInfo, deviceCredentials)
                };
            }

            return null;
        }).Where(v => v is not null).ToList() ?? [];
    }

    public RecordingStream GetNextRecordingStreamByTime(List<RecordingStream> recordingStreamList,
        DateTime currentTime, bool isForward = true, DateTime? rangeFrom = null, DateTime? rangeTo = null)
    {
        // Only currentTime is converted to UTC. The stream times and the optional range bounds are
        // compared as given.
        var currentTimeUtc = currentTime.ToUniversalTime();
        if (isForward)
        {
            // Going forward, streams are sorted by start, and the first one starting strictly
            // after now whose start lies inside the range is taken. For example, with starts at
            // 09:00, 10:00 and 11:00 and now at 09:30, the 10:00 stream is returned, or the 11:00
            // stream if rangeFrom is 10:30.
            return recordingStreamList?.OrderBy(v => v.StartTime).FirstOrDefault(v =>
                v.StartTime > currentTimeUtc && (rangeFrom == null || rangeFrom <= v.StartTime) &&
                (rangeTo == null || rangeTo >= v.StartTime));
        }

        // Going backward, streams are sorted by start descending, and the first one that ended
        // strictly before now and whose end lies inside the range is taken. A stream still running
        // at currentTime is never returned in either direction.
        return recordingStreamList?.OrderByDescending(v => v.StartTime).FirstOrDefault(
            v => v.EndTime < currentTimeUtc && (rangeFrom == null || rangeFrom <= v.EndTime) &&
                 (rangeTo == null || rangeTo >= v.EndTime));
    }

    public async Task<Nvr> GetNvrById(Guid id)
    {
        var url = $"/AppServer/api/v1/nvrs/{id}";
        return await _webApiClient.GetAsync<Nvr>(url, CancellationToken.None)
            .ConfigureAwait(false);
    }

    public async Task<string> GetPlaybackFrame(string playbackFrameUrl, DateTime dateTime)
    {
        // ParseQueryString is applied to the whole URL. If it finds any name=value key, the time
        // parameter is appended with '&'; otherwise '?' starts the query.
        var containsQuery = HttpUtility.ParseQueryString(playbackFrameUrl).HasKeys();

        // The time is sent in UTC. The colons are escaped so that the current culture's time
        // separator cannot replace them.
        var frameUrl = $"{playbackFrameUrl}{(containsQuery ? "&" : "?")}time={dateTime.ToUniversalTime():yyyy-MM-ddTHH\\:mm\\:ssZ}";

        var playbackImageFrameByteData = await _webApiClient.DownloadDataAsync(frameUrl, CancellationToken.None);

        if (playbackImageFrameByteData is not null)
        {
            // The downloaded frame bytes are returned as Base64 text. A null download gives null.
            return Convert.ToBase64String(playbackImageFrameByteData);
        }

        return null;
    }

    public async Task<List<PresetDetails>> GetPresets(string sourceId, CancellationToken ct)
    {
        var url = "/AppServer/api/v1/videos/" + sourceId + "/ptz/presets";
        return await DoGetPresetDetails(url, ct);
    }

    public async Task<List<PTZPresetTourDetails>> GetPresetTourDetails(string sourceId, CancellationToken ct)
    {
        var url =
            "/AppServer/api/v1/videos/" + sourceId + "/ptz/preset-tours";
        return await _webApiClient.GetAsync<List<PTZPresetTourDetails>>(
            url,
            ct).ConfigureAwait(false);
    }

    public async Task<PTZOption?> GetPTZOption(Guid sourceId)
    {
        var url = $"/AppServer/api/v1/videos/{sourceId}/ptz/options";
        return await _webApiClient.GetAsync<PTZOption>(url,
            CancellationToken.None).ConfigureAwait(false);
    }

    public DateTime? GetRecordingCursorStartTime(List<RecordingSection> recSections, DateTime startTime,
        bool isForward = true)
    {
        // Example: with sections covering 10:00 to 10:30 and 11:00 to 11:30 and startTime 10:45,
        // no time section contains 10:45. Going forward returns 11:00, the earliest later section
        // start; going back returns 10:30, the latest earlier section end. startTime is compared
        // without UTC conversion, and null comes back when nothing lies in the search direction.
        if (recSections is null)
        {
            return null;
        }

        // if current time falls within one of the recording section, return the same time
        var currentTimeRecording = recSections.Any(v =>
            v.RecordingTimeSections.Any(r => r.StartTime <= startTime && startTime <= r.EndTime));
        if (currentTimeRecording)
        {
            return startTime;
        }

        //current time doesn't fall within any of the recording section, so need to find relative time
        if (isForward)
        {
            // if current time is before any of the recording time, return its earliest time
            var beforeEarliestRecording = recSections.OrderBy(x => x.EarliestRecording).FirstOrDefault(v =>
                v.EarliestRecording > startTime);
            return beforeEarliestRecording?.EarliestRecording;
        }
        else
        {
            // if current time is after recordings , return its latest rec time
            var afterLatestRecording = recSections.OrderByDescending(x => x.LatestRecording).FirstOrDefault(v =>
                v.LatestRecording < startTime);
            return afterLatestRecording?.LatestRecording;
        }
    }

    public async Task<List<RecordingDetails>> GetRecordingDetails(string sourceId, string timeout, string minGapPeriod,
        int minResults, int maxResults, string waitTime, DateTime startTime, DateTime endTime)
    {
        // Searching takes two requests. The POST creates a search on the server and returns a
        // token, and GetRecordingDetailList then polls the token URL for the results.
        var url = $"/AppServer/api/v1/recording-search?sourceId={sourceId}";
        var recordingSearchQuery = new RecordingSearchQuery
        {
            EndTime = endTime,
            StartTime = startTime,
            MinGapPeriod = minGapPeriod,
            Timeout = timeout
        };

        var recordingResults = await _webApiClient
            .PostAsync<RecordingSearchQueryResult, RecordingSearchQuery>(url, recordingSearchQuery,
                CancellationToken.None, false).ConfigureAwait(false);
        // Without a search token there is nothing to poll, so null is returned.
        if (recordingResults is not null && !string.IsNullOrEmpty(recordingResults.SearchToken))
        {
            url =
                $"/AppServer/api/v1/recording-search/{recordingResults.SearchToken}?minResults={minResults}&maxResults={maxResults}&waitTime={waitTime}";
            return await GetRecordingDetailList(url);
        }

        return null;
    }

    public async Task<List<RecordingSection>> GetRecordingSections(string sourceId, DateTime endTime,
        DateTime? startTime = null, double minGapSeconds = 1d)
    {
        // The 10-second span is passed as the timeout argument of GetRecordingDetails. The
        // minGapSeconds span is passed as the minimum gap, and the 1-second span as the wait time
        // for each poll.
        var maxGapPeriodString = TimeSpan.FromSeconds(10).ToXmlString();
        var minGapPeriodString = TimeSpan.FromSeconds(minGapSeconds).ToXmlString();
        var waitTimeString = TimeSpan.FromSeconds(1).ToXmlString();

        // A null or DateTime.MinValue start means the 20 minutes before endTime.
        startTime = (startTime is null || startTime == DateTime.MinValue) ? endTime.AddMinutes(-20) : startTime;
        var recordingSections = (await GetRecordingDetails(sourceId, maxGapPeriodString, minGapPeriodString,
                MinResults, MaxResults, waitTimeString, startTime.Value, endTime))
            ?.Where(r => r.RecordingSections != null)
            .SelectMany(v => v.RecordingSections)
            .ToList();

        // An empty result is turned into null, so callers only need to check for null.
        if (recordingSections?.Any() == true)
        {
            return recordingSections;
        }

        return null;
    }

    public async Task<RecordingStream> GetRecordingStream(Guid sourceId)
    {
        var url = "/AppServer/api/v1/videos/" + sourceId.ToString() + "/playbacks";
        var recordingInfo = await _webApiClient.GetAsync<List<RecordingStream>>(
            url,
            CancellationToken.None).ConfigureAwait(false);
        return recordingInfo?.MaxBy(v => v.EndTime);
    }

    public RecordingStream GetRecordingStreamByTime(List<RecordingStream> recordingStreams, DateTime currentTime)
    {
        var currentTimeUtc = currentTime.ToUniversalTime();
        // Both bounds are inclusive, and the first match in list order wins. The list is not
        // sorted, so overlapping streams resolve by their position in the list.
        return recordingStreams?.FirstOrDefault(v => currentTimeUtc >= v.StartTime && currentTimeUtc <= v.EndTime);
    }

    public StreamingInfoModel GetRecordingStreamingInfo(RecordingStream recordingStream)
    {
        // This works like GetAudioRecordingStreamInfo: the recording's own credentials, encrypted,
        // and a local, culture-formatted start time. It sets no NvrServerId.
        var recordingPlayerCredential = GetPlayerCredential(recordingStream.Credentials, true);
        return new StreamingInfoModel
        {
            NVR_URI = GetRecordingStreamUriWithCreds(recordingStream, recordingPlayerCredential),
            EarliestPlaybackTime = recordingStream.StartTime.ToLocalTime()
                .ToString(CultureInfo.CurrentCulture)
        };
    }

    public async Task<List<RecordingStream>> GetRecordingStreamList(Guid sourceId)
    {
        var url = "/AppServer/api/v1/videos/" + sourceId.ToString() + "/playbacks";
        return await _webApiClient.GetAsync<List<RecordingStream>>(
            url,
            CancellationToken.None).ConfigureAwait(false);
    }

    public async Task<string> GetRecordingStreamUri(Guid sourceId)
    {
        var url = "/AppServer/api/v1/videos/" + sourceId.ToString() + "/playbacks";
        var recordingInfo = await _webApiClient.GetAsync<List<RecordingStream>>(
            url,
            CancellationToken.None).ConfigureAwait(false);
        // Takes the first recording returned together with the credentials of the NVR behind the
        // first cached video stream, not the recording's own credentials as the RecordingStream
        // overload does. An empty recording list still reaches GetRecordingStreamUriWithCreds and
        // yields an empty string.
        var recording = recordingInfo?.FirstOrDefault();
        var streams = GetVideoStream(sourceId);

        var nvrStreamingInfo = streams?.FirstOrDefault()?.NvrStreamingInfo;
        if (recordingInfo is not null && nvrStreamingInfo is not null)
        {
            var nvrCredentials = GetCredentials(nvrStreamingInfo);
            return GetRecordingStreamUriWithCreds(recording, nvrCredentials);
        }

        return string.Empty;
    }

    public string GetRecordingStreamUri(RecordingStream recordingStream)
    {
        if (recordingStream == null)
        {
            return string.Empty;
        }

        var recordingPlayerCredential = GetPlayerCredential(recordingStream.Credentials, true);
        return GetRecordingStreamUriWithCreds(recordingStream, recordingPlayerCredential);
    }

    public List<StreamingInfoModel> GetRecordingStreamUri(Guid sourceId, RecordingStream? recordingStream)
    {
        var streamList = GetVideoStream(sourceId);
        // Each returned entry carries the same recording URI, built by the RecordingStream
        // overload from the recording's own credentials. The stream only supplies resolution,
        // encoding and frame rate.
        return streamList?.Select(v =>
        {
            if (v?.NvrStreamingInfo is not null)
            {
                var playbackTime = recordingStream?.StartTime.ToLocalTime()
                    .ToString(CultureInfo.CurrentCulture) ?? string.Empty;
                {
                    return new StreamingInfoModel
                    {
                        Id = v.Id,
                        ResolutionX = v.ResolutionX,
                        ResolutionY = v.ResolutionY,
                        RecResolutionX = v.ResolutionX,
                        RecResolutionY = v.ResolutionY,
                        VideoEncoding = v.Encoding,
                        FrameRate = v.FPS,
                        NVR_URI = GetRecordingStreamUri(recordingStream),
                        EarliestPlaybackTime = playbackTime
                    };
                }
            }

            return null;
        }).Where(v => v is not null).ToList() ?? [];
    }

    public List<AudioStreamingInfoModel> GetRemovedChannelAudioRecStreamingUri(RecordingStream? recordingStream)
    {
        // Builds the URI from the recording alone and needs no entry in the stream caches. A null
        // recording gives an empty list.
        if (recordingStream is not null)
        {
            {
                var recordingPlayerCredential = GetPlayerCredential(recordingStream.Credentials, true);
                var audioRecStreamingInfo = new AudioStreamingInfoModel
                {
                    NVR_URI = GetRecordingStreamUriWithCreds(recordingStream, recordingPlayerCredential),
                    EarliestPlaybackTime = recordingStream.StartTime.ToLocalTime()
                        .ToString(CultureInfo.CurrentCulture)
                };
                return [audioRecStreamingInfo];
            }
        }

        return [];
    }

    public List<StreamingInfoModel> GetRemovedChannelRecStreamingUri(RecordingStream? recordingStream)
    {
        if (recordingStream is not null)
        {
            var recordingPlayerCredential = GetPlayerCredential(recordingStream.Credentials, true);

            var streamingInfo = new StreamingInfoModel
            {
                NVR_URI = GetRecordingStreamUriWithCreds(recordingStream, recordingPlayerCredential),
                EarliestPlaybackTime = recordingStream.StartTime.ToLocalTime()
                    .ToString(CultureInfo.CurrentCulture)
            };
            return [streamingInfo];
        }
        return [];
    }

    public string GetStreamHttpUrl(Guid sourceId)
    {
        var streamList = GetVideoStream(sourceId);
        if (streamList is { Count: > 0 })
        {
            var res = streamList.FirstOrDefault();
            var credentials = GetCredentials(res?.NvrStreamingInfo, false);
            return res?.NvrStreamingInfo?.HttpUri is not null
                ? res.NvrStreamingInfo.HttpUri.Insert(7, credentials)
                : string.Empty;
        }

        return string.Empty;
    }

    public VideoAIServerInfo GetVideoAnalyticsServer(Guid? videoResourceId)
    {
        if (!videoResourceId.HasValue)
        {
            return null;
        }

        // Returns Clone() of the first analytics server that lists the source among its
        // VideoSources. A null id or no match gives null.
        return _videoAiServers.FirstOrDefault(va => va?.VideoSources?.Any(vs => vs.SourceId == videoResourceId) ==
                                                    true)?.Clone();
    }

    public async Task<List<VideoAIServerInfo>> GetVideoAnalyticsServerInfo(VideoAIServerType serverType)
    {
        // string.Format renders the enum value by its name into the path.
        var url = string.Format("/AppServer/api/v1/vas-video-analytics-servers/{0}/get-server-by-type-id", serverType);
        return await _webApiClient.GetAsync<List<VideoAIServerInfo>>(url, CancellationToken.None)
            .ConfigureAwait(false);
    }

    public List<VideoStream> GetVideoStream(Guid id)
    {
        _videoStreams.TryGetValue(id, out var res);
        return res;
    }

    public async Task LoadDevices(IReadOnlyList<ResourceModel> content)
    {
        // The full device list is always fetched. The dictionaries are filled only when DeviceInfo
        // is empty, which happens on the first load or after CleanResources.
        var url = "/AppServer/api/v1/devices";
        var devices = await _webApiClient.GetAsync<List<Device>>(url,
            CancellationToken.None).ConfigureAwait(false);
        if (DeviceInfo.IsEmpty)
        {
            if (devices?.Any() == true)
            {
                foreach (var device in devices)
                {
                    AllDeviceInfo.TryAdd(device.Id, device);
                }
                var deviceMap = content.ToDeviceIdSet();
                // The permission flag is read only after the user account task finishes, so the
                // filter uses the loaded account and not a default.
                await _authZService.UserAccountTask;

                // A user without config access keeps only the devices whose Id appears in the set
                // that ToDeviceIdSet builds from the loaded resources. AllDeviceInfo still keeps
                // every device.
                devices = _authZService.AllowConfigResourceAccess
                    ? devices
                    : devices.Where(v => deviceMap.Contains(v.Id)).ToList();
                foreach (var device in devices)
                {
                    DeviceInfo.TryAdd(device.Id, device);
                }
            }
        }

        // When DeviceInfo was already filled, the branch above is skipped and the unfiltered
        // server list is published.
        if (devices is not null)
        {
            _cachedDevices.OnNext(devices);
        }
    }

    public async Task LoadNvrs()
    {
        var url = "/AppServer/api/v1/nvrs";
        var nvrs = await _webApiClient.GetAsync<List<Nvr>>(url,
            CancellationToken.None).ConfigureAwait(false);
        if (nvrs is not null)
        {
            _cachedNvrs.OnNext(nvrs);
        }
    }

    public async Task LoadResources(ServerFeatures serverFeatures)
    {
        // This must be set before the loaders start, because LoadResourceGroups,
        // LoadResourceModels and LoadSpeakerStreams read it.
        _serverFeatures = serverFeatures;
        List<ResourceModel> content = null;

        // Layouts load in the background and are published whenever they arrive. LoadResources
        // does not wait for them.
        LoadAsyncResources();

        // All loaders run concurrently. The LoadResourceModels entry is a ContinueWith
        // continuation: v has already finished when it runs, so content is assigned at once.
        // WhenAll tracks only the continuation's outer task, so it can finish before LoadDevices
        // does.
        await Task.WhenAll(
            PartnerResources(),
            LoadResourceModels().ContinueWith(async v =>
            {
                content = await v; // result of LoadResourceModels()
                await LoadDevices(content);
            }),
            LoadResourceGroups(),
            LoadAudioStreams(),
            LoadVideoStreams(),
            LoadNvrs(),
            LoadDigitalInputs(),
            LoadRelayOutputs(),
            LoadExternalEventResources(),
            LoadCmsResource(),
            LoadAiServersInfo());

        // A failed or null resource load still publishes an empty list, so subscribers always get
        // a value.
        content ??= [];
        _cachedResources.OnNext(content);

        // This must come after the OnNext above, because UpdateTreeResources reads
        // ResourceStreamModels, which SubscribeSelf updates synchronously from that publication.
        UpdateTreeResources();

        // The alarm stream gets only AlarmMonitor resources, while ViewStream gets the whole list.
        _alarmResourceStream.OnNext(content.Where(v => v.ResourceType == ResourceType.AlarmMonitor).ToList());
        ViewStream.OnNext(content);
        GetMonitorInfoResponses(content);
        // Each call adds another lasting subscription to ResourceStream, so later non-empty
        // resource publications also rebuild the shortcuts.
        GetResourceShortcuts();
        AddEventReferenceData();
    }

    public async Task LoadVideoStreams()
    {
        // The lock makes sure only one caller creates a new TaskCompletionSource and triggers a
        // fetch. Callers that arrive while one is pending reuse it.
        lock (_syncRoot)
        {
            if (_tcs == null || _tcs.Task.IsCompleted)
            {
                _tcs = new TaskCompletionSource();
                _loadVideoResourceReqs.OnNext(1);
            }
        }

        // Every caller awaits the same pending task. For example, three calls within one 4-second
        // sample period create one task, cause one fetch and all complete together, up to about 4
        // seconds later.
        await _tcs.Task;
    }

    public async Task PartnerResources()
    {
        var url = "/AppServer/api/v1/partners";
        var res = await _webApiClient.GetAsync<List<ExternalPartner>>(url,
            CancellationToken.None).ConfigureAwait(false);
        if (res is not null)
        {
            // The stored list is replaced only on a non-null response; a null response leaves the
            // previous partners in place.
            _externalPartnersList = res;
            _externalPartners.OnNext(res);
            // VAX partner users are fetched in the background and are not awaited by
            // LoadResources.
            _ = GetVaxPartnerUserIds(res);
        }
    }

    public void RefreshResourceModelList(List<ResourceModel> resourceModels, ResourceGroupModel resourceGroupModel)
    {
        // The group is published first, so group subscribers update before the resource
        // subscribers.
        _cachedResourcesGroup.OnNext(resourceGroupModel);

        var alarms = resourceModels.Where(x => x.ResourceType == ResourceType.AlarmMonitor).ToList();
        // Alarms are published only when the new list has some. An alarm-free refresh therefore
        // leaves the previous alarm list on the stream.
        if (alarms.Any())
        {
            _alarmResourceStream.OnNext(alarms);
        }

        _cachedResources.OnNext(resourceModels);
        ViewStream.OnNext(resourceModels);
    }

    public void UpdateTreeResources()
    {
        // Keeps only the resource types that TreeResourceHelper.IsValidResource accepts and
        // publishes them to the tree stream.
        var latest = ResourceStreamModels.ToList();
        _treeResourceStream.OnNext(latest.Where(k => TreeResourceHelper.IsValidResource(k.ResourceType)).ToList());
    }

    public async Task SelectPTZPreset(string sourceId, string presetToken)
    {
        // The goto request carries priority level 1 and the username exactly as the auth service
        // gives it.
        var postPresetUrl = "/AppServer/api/v1/videos/" + sourceId + "/ptz/presets/goto";

        var selectPresetRequestParam = new SelectPresetRequestParams
        {
            PresetToken = presetToken,
            Priority = new PTZStopRequestParam
            {
                PriorityLevel = 1,
                UserName = _authService.Username
            }
        };

        await _webApiClient.PostAsync(postPresetUrl, selectPresetRequestParam,
            CancellationToken.None).ConfigureAwait(false);
    }

    public async Task SelectPTZPresetTour(string sourceId, string presetToken)
    {
        var postUrl =
            "/AppServer/api/v1/videos/" + sourceId + "/ptz/preset-tours/start";

        // Sends StartKey as the tour operation together with the tour token; the priority is the
        // same as in SelectPTZPreset.
        var selectPresetTourRequestParams = new SelectPresetTourRequestParams
        {
            PresetTourOperation = StartKey,
            Priority = new PTZStopRequestParam
            {
                PriorityLevel = 1,
                UserName = _authService.Username
            },
            TourToken = presetToken
        };

        await _webApiClient.PostAsync(postUrl, selectPresetTourRequestParams,
            CancellationToken.None).ConfigureAwait(false);
    }

    public async Task<bool> SetAuxCommand(string command, Guid id)
    {
        var postUrl = $"/AppServer/api/v1/videos/{id}/auxiliary-command";
        var auxCommand = new AuxCommand { Command = command, SourceId = id };
        // Returns the client's boolean result for the post.
        return await _webApiClient.PostAsync(
            postUrl,
            auxCommand,
            CancellationToken.None).ConfigureAwait(false);
    }

    public async Task<ResponseModel<ResponseStatus, ErrorModel>> SetAuxCommandWithResponse(string command, Guid id)
    {
        var postUrl = $"/AppServer/api/v1/videos/{id}/auxiliary-command";
        var auxCommand = new AuxCommand { Command = command, SourceId = id };
        // This sends the same request as SetAuxCommand but returns the typed status or error model
        // instead of a bool.
        return await _webApiClient.PostAsyncWithErrorResponse<ResponseStatus, ErrorModel, AuxCommand>(
            postUrl,
            auxCommand,
            CancellationToken.None).ConfigureAwait(false);
    }

    public async Task SetVideoStreamMove(string sourceId, float panTiltX, float panTiltY, float zoomX,
        string? timeOut = null)
    {
        var postZoomUrl = "/AppServer/api/v1/videos/" + sourceId + "/ptz/continuous-move";
        // Continuous moves and stops use priority level 5 and a lowercased username. A null
        // timeout is sent as null.
        var ptzMoveRequestParams = new PTZMoveRequestParams
        {
            Priority = new Priority
            {
                PriorityLevel = 5,
                UserName = _authService?.Username?.ToLower()
            },
            Speed = new Speed
            {
                PanTilt = new PanTilt
                {
                    X = panTiltX,
                    Y = panTiltY
                },
                Zoom = new Zoom
                {
                    X = zoomX
                }
            },
            TimeOut = timeOut
        };

        await _webApiClient.PostAsync(postZoomUrl, ptzMoveRequestParams,
            CancellationToken.None).ConfigureAwait(false);
    }

    public async Task StopVideoStreamMove(string sourceId)
    {
        var videoPostStopPtzUrl = "/AppServer/api/v1/videos/" + sourceId + "/ptz/stop";
        // The stop request uses the same priority and lowercased username as SetVideoStreamMove.
        var ptzStopRequestParams = new PTZStopRequestParam
        {
            PriorityLevel = 5,
            UserName = _authService?.Username?.ToLower()
        };
        await _webApiClient.PostAsync(videoPostStopPtzUrl, ptzStopRequestParams,
            CancellationToken.None).ConfigureAwait(false);
    }

    public void UpdateChangedStreamList(List<BaseStream> streams)
    {
        // Changed streams are grouped by source. Only streams whose Id is already cached are
        // replaced, and unknown Ids are ignored. A source found among the video streams is never
        // checked among the audio streams.
        streams.GroupBy(v => v.SourceId).ToList().ForEach(v =>
        {
            if (_videoStreams.TryGetValue(v.Key, out var streamList))
            {
                v.ToList().ForEach(u =>
                {
                    try
                    {
                        var stream = streamList.FirstOrDefault(s => s.Id == u.Id);
                        if (stream is not null)
                        {
                            // The old entry is removed and the new one appended, so a replaced
                            // stream moves to the end of its source's list.
                            streamList.Remove(stream);
                            streamList.Add(u as VideoStream);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error($"UpdateChangedVideoStreamList :{ex}", ex);
                    }
                });

                // The source is announced once per group, even when none of its streams matched.
                _resourceVideoStreamUpdates.OnNext(v.Key);
            }
            else if (_audioStreams.TryGetValue(v.Key, out var audioStreamList))
            {
                // The audio cache is consulted only when the source has no video entry.
                v.ToList().ForEach(u =>
                {
                    try
                    {
                        var stream = audioStreamList.FirstOrDefault(s => s.Id == u.Id);
                        if (stream is not null)
                        {
                            audioStreamList.Remove(stream);
                            audioStreamList.Add(u as AudioStream);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error($"UpdateChangedAudioStreamList :{ex}", ex);
                    }
                });

                _resourceAudioStreamUpdates.OnNext(v.Key);
            }
        });
    }

    public void UpdateDeleteStreams(List<Guid> streamIds)
    {
        // The flag is shared by all ids. Once one id matches a video stream, the audio search is
        // skipped for that id and for every later one.
        var isVideoType = false;
        streamIds?.ForEach(s =>
        {
            // Every source's list is scanned, and at most one stream per list is removed for each
            // id. Each removal announces that list's source.
            foreach (var kv in _videoStreams)
            {
                var stream = kv.Value.FirstOrDefault(r => r.Id == s);
                if (stream is not null)
                {
                    kv.Value.Remove(stream);
                    isVideoType = true;
                    _resourceVideoStreamUpdates.OnNext(kv.Key);
                }
            }

            if (!isVideoType)
            {
                foreach (var kv in _audioStreams)
                {
                    var stream = kv.Value.FirstOrDefault(r => r.Id == s);
                    if (stream is not null)
                    {
                        kv.Value.Remove(stream);
                        _resourceAudioStreamUpdates.OnNext(kv.Key);
                    }
                }
            }
        });
    }

    public void UpdateDeviceStreams(List<Device> devices)
    {
        // Works on a null-free copy of the mirrored list. Only devices that are already cached are
        // replaced, and unknown ones are ignored.
        var deviceModels = _devicesStreamModels;
        var latest = deviceModels.Where(k => k != null).ToList();

        devices.ForEach(r =>
        {
            try
            {
                var stream = latest.FirstOrDefault(s => s.Id == r.Id);
                if (stream is not null && r is not null)
                {
                    latest.Remove(stream);
                    latest.Add(r);
                    // AddOrUpdate also inserts the device if it was missing from that dictionary.
                    DeviceInfo.AddOrUpdate(r.Id, r, (_, _) => r);
                    AllDeviceInfo.AddOrUpdate(r.Id, r, (_, _) => r);
                    _deviceUpdates.OnNext(new NotificationPayload<Device>
                        { NotificationType = NotificationType.Modified, Item = r });
                }
            }
            catch (Exception e)
            {
                _logger.Error($"HandleChangeDevice :{e}", e);
            }
        });
        // The copy is republished even when nothing matched.
        _cachedDevices.OnNext(latest);
    }

    public void UpdateExternalEvents(List<ExternalEventListener> externalEvents)
    {
        _externalEvents.OnNext(externalEvents);
    }

    public async void UpdateExternalPartnerDetails(List<ExternalPartner> externalPartners)
    {
        try
        {
            // Reloads every analytics server type and republishes the rebuilt list on
            // VideoAnalyticsIStream.
            await LoadAiServersInfo();
            _cachedVideoAiServers.OnNext(_videoAiServers);
        }
        catch
        {
        }
    }


    public void UpdateNvrStorageStream(List<RecordingStorage> v)
    {
        _cachedNvrStorage.OnNext(v);
    }

    public void UpdateNvrStreams(List<Nvr> res)
    {
        // Works on the mirrored list in place. Only NVRs that are already cached are replaced, and
        // null entries are skipped. The list is republished only if something changed.
        var nvrModels = _nvrStreamModels;
        var canUpdateCachedNvrs = false;

        res.ForEach(r =>
        {
            try
            {
                var stream = nvrModels.FirstOrDefault(s => s.Id == r.Id);
                if (stream is not null)
                {
                    if (r is not null)
                    {
                        nvrModels.Remove(stream);
                        nvrModels.Add(r);
                        canUpdateCachedNvrs = true;
                        _nvrUpdates.OnNext(new NotificationPayload<Nvr>
                            { NotificationType = NotificationType.Modified, Item = r });
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error while updating NVR...", e);
            }
        });

        if (canUpdateCachedNvrs)
        {
            _cachedNvrs.OnNext(nvrModels);
        }
    }

    public void UpdatePartnerResources(List<ExternalPartner> partners, bool isDeleted = false)
    {
        if (!isDeleted)
        {
            // Partner Ids are compared case-insensitively, and only partners not yet known are
            // appended.
            var addedPartners = partners
                .Where(v => !_externalPartnersList.Any(k => v.Id.EqualsIgnoreCase(k.Id)))
                .ToList();
            _externalPartnersList.AddRange(addedPartners);
        }
        else
        {
            // Deleting builds a new list without the matching Ids, so earlier readers of
            // ExternalPartnersList keep the old instance.
            _externalPartnersList = _externalPartnersList.Where(v => !partners.Any(k => v.Id.EqualsIgnoreCase(k.Id)))
                .ToList();
        }

        // The live list itself is published, not a copy, and the VAX partner users are not
        // refreshed here.
        _externalPartners.OnNext(_externalPartnersList);
    }


    public async Task<bool> UpdateRelayOverrideOutputState(Guid relayId, Guid deviceId, VAXOutputOverrideModel model)
    {
        // The relay and device ids are formatted into the path.
        var url = string.Format("/AppServer/api/v1/access-controller/resource/{0}/override-output/{1}", relayId, deviceId);
        return await _webApiClient.PostAsync(url, model,
            CancellationToken.None).ConfigureAwait(false);
    }

    public async Task<bool> UpdateRelayState(Guid relayId, RelayStateModel model)
    {
        var url = $"/AppServer/api/v1/relay-outputs/{relayId}/state";
        // The new relay state is sent as a PATCH, and the client's boolean result is returned.
        return await _webApiClient.PatchAsync(url, model,
            CancellationToken.None).ConfigureAwait(false);
    }

    public void UpdateStreamList(List<BaseStream> streams)
    {
        // New streams are appended to their source's list without checking for duplicate Ids. A
        // source seen for the first time gets a new list. A null argument does nothing.
        streams?.ForEach(s =>
        {
            if (s is VideoStream videoStream)
            {
                if (_videoStreams.TryGetValue(videoStream.SourceId, out var streamList))
                {
                    streamList.Add(videoStream);
                }
                else
                {
                    _videoStreams.Add(videoStream.SourceId, [videoStream]);
                }

                _resourceVideoStreamUpdates.OnNext(videoStream.SourceId);
            }
            else if (s is AudioStream audioStream)
            {
                // Only audio sources and audio outputs are stored; other audio streams are
                // dropped.
                if (audioStream.SourceType is ResourceType.AudioSource or ResourceType.AudioOutput)
                {
                    if (_audioStreams.TryGetValue(audioStream.SourceId, out var streamList))
                    {
                        streamList.Add(audioStream);
                    }
                    else
                    {
                        _audioStreams.Add(audioStream.SourceId, [audioStream]);
                    }
                }

                // The notification fires for every audio stream, including those that were not
                // stored.
                _resourceAudioStreamUpdates.OnNext(audioStream.SourceId);
            }
        });
    }

    #region Private

    private static void EvaluateShowOnMap(List<ResourceModel> models)
    {
        // Collects every non-null map item from the Map resources. A Map resource whose MapItems
        // is null would make SelectMany throw.
        var mapItems = models.Where(m => m.ResourceType == ResourceType.Map)
            .SelectMany(v => v.MapItems)
            .Where(v => v != null).ToList();
        // When no map items exist, the CanShowOnMap flags are left untouched rather than reset.
        if (!mapItems.Any())
        {
            return;
        }

        models.Where(m =>
                m.ResourceType
                    is ResourceType.AudioSource
                    or ResourceType.PlaybackVideoSource
                    or ResourceType.PlaybackAudioSource
                    or ResourceType.VideoSource)
            .ToList().ForEach(v =>
            {
                // A source can be shown on the map when any map item's Data.ResourceId equals its
                // Id string, ignoring case.
                v.CanShowOnMap = mapItems.Any(a => string.Equals(a.Data?.ResourceId, v.Id.ToString(),
                    StringComparison.OrdinalIgnoreCase));
            });
    }

    private static bool ValidateShortcutResource(ResourceType resourceType)
    {
        // These ten types can carry shortcuts; every other type is left out of
        // GetResourceShortcuts.
        switch (resourceType)
        {
            case ResourceType.AudioSource:
            case ResourceType.PlaybackAudioSource:
            case ResourceType.PlaybackVideoSource:
            case ResourceType.RelayOutput:
            case ResourceType.Tour:
            case ResourceType.Url:
            case ResourceType.VAXDoorResource:
            case ResourceType.VideoSource:
            case ResourceType.View:
            case ResourceType.Map:
                return true;
            default:
                return false;
        }
    }

    private void AddEventReferenceData()
    {
        // Each name is added only when absent, so repeated loads keep the first lists. After
        // CleanResources empties the dictionary, the next load adds them again. The ids are fixed
        // values declared with the fields.
        if (!_eventReferenceData.ContainsKey("Operational Databases"))
            _eventReferenceData.Add("Operational Databases",
            [
                _vmsDataBaseStatusId,
                _vmsAlarmDataBaseStatusId,
                _vmsDashBoardDataBaseStatusId,
                _vmsPartnerDataBaseStatusId,
                _vmsArchiveDataBaseStatusId
            ]);
        if (!_eventReferenceData.ContainsKey("Open Alarms"))
            _eventReferenceData.Add("Open Alarms", [_openAlarmCountId]);
        if (!_eventReferenceData.ContainsKey("Upp Date Expiration"))
            _eventReferenceData.Add("Upp Date Expiration", [_uppDateExpirationId]);
    }


    private async Task<bool> CreateBookmarkEvent(BookmarkActions bookmarkAction, Guid bookmarkId, Guid sourceId,
        ResourceType sourceType, string creationTime)
    {
        // The action and source type are sent as enum names, and the time as the bookmark's stored
        // string, unparsed.
        var url = "/AppServer/api/v1/events/bookmark/";
        var content = new CreateBookmarkEventParam
        {
            action = bookmarkAction.ToString(),
            id = bookmarkId,
            sourceId = sourceId,
            sourceType = sourceType.ToString(),
            time = creationTime
        };
        return await _webApiClient.PostAsync(url, content, CancellationToken.None).ConfigureAwait(false);
    }

    private async Task<List<PresetDetails>> DoGetPresetDetails(string url, CancellationToken ct)
    {
        return await _webApiClient.GetAsync<List<PresetDetails>>(url, ct).ConfigureAwait(false);
    }

    private async Task DoLoadVideoStreams()
    {
        var url = "/AppServer/api/v1/video-streams";
        var videoStreams = await _webApiClient.GetAsync<List<VideoStream>>(url,
            CancellationToken.None).ConfigureAwait(false);

        if (videoStreams is not null)
        {
            // The cache is cleared only after a non-null response, so a null response keeps the
            // previous streams. Rebuilding then groups streams by source, the same way
            // UpdateStreamList does.
            _videoStreams.Clear();
            videoStreams.ForEach(v =>
            {
                if (_videoStreams.TryGetValue(v.SourceId, out var streamList))
                {
                    streamList.Add(v);
                }
                else
                {
                    _videoStreams.Add(v.SourceId, [v]);
                }
            });
            // The raw server list is published, not the grouped dictionary.
            _videoStreamUpdates.OnNext(videoStreams);
        }

        _tcs.SetResult();
    }

    private void EvaluateDeviceMap(List<ResourceModel> models)
    {
        // Resource ids are grouped by DeviceId. For example, resources A and B on device D1 and C
        // on device D2 give {D1: [A, B], D2: [C]}. This runs on every _cachedResources
        // publication, so the map always follows the latest resource list.
        _resourceDeviceMap = models
            .GroupBy(v => v.DeviceId)
            .ToDictionary(g => g.Key, g => g.Select(v => v.Id).ToList());
    }

    /// <summary>
    /// Starts from fixed default credentials. An array with one part uses it as the password and
    /// keeps the default username. With two or more parts, the first is the username and the second
    /// the password, and any further parts are dropped, so [u, p, x] gives (u, p). A null or empty
    /// array keeps both defaults.
    /// </summary>
    private Tuple<string, string> GetCredential(string[] cred)
    {
        var username = "ADMIN";
        var password = "1234";

        if (cred is { Length: > 0 })
        {
            if (cred.Length == 1)
            {
                password = cred[0];
                _logger?.Info("Username is empty,used ADMIN as default username");
            }
            else
            {
                username = cred[0];
                password = cred[1];
            }
        }

        return new Tuple<string, string>(username, password);
    }

    private string GetCredentials(StreamingInfo? nvrStreamInfo, bool encrypt = true)
    {
        // _cachedNvrs replays its last value synchronously on subscribe, so creds is set before it
        // is returned. If nothing has been published yet, the callback never runs and an empty
        // string comes back.
        if (nvrStreamInfo is not null)
        {
            var nvrServerId = nvrStreamInfo.ServerId;
            var creds = string.Empty;
            NvrStream.Take(1).Subscribe(nvrs =>
            {
                // Guid.ToString gives the lowercase hyphenated form, and that string must equal
                // ServerId exactly. Without a match, a null credential reaches GetPlayerCredential
                // and its defaults apply.
                var nvr = nvrs.FirstOrDefault(n => n.Id.ToString().Equals(nvrServerId));
                creds = GetPlayerCredential(nvr?.Credentials, encrypt);
            }).Dispose();

            return creds;
        }

        return string.Empty;
    }

    private string GetDeviceCredentials(StreamingInfo? deviceStreamInfo, bool encrypt = true)
    {
        if (deviceStreamInfo is not null)
        {
            var deviceServerId = deviceStreamInfo.ServerId;
            var deviceCred = string.Empty;
            // This works the same way as GetCredentials but reads the latest device list.
            DevicesStream.Take(1).Subscribe(device =>
            {
                try
                {
                    var dev = device.FirstOrDefault(n => n.Id.ToString().Equals(deviceServerId));
                    deviceCred = GetPlayerCredential(dev?.Credentials, encrypt);
                }
                catch (Exception e)
                {
                }
            }).Dispose();

            return deviceCred;
        }

        return string.Empty;
    }

    private string GetLiveStreamUriWithCreds(StreamingInfo? streamingInfo, string creds)
    {
        var streamPath = string.Empty;

        if (streamingInfo is null)
        {
            return streamPath;
        }

        // For live video, TCP selects the RTSP URI and HTTP the HTTP URI. UDP and any other
        // setting select the UDP URI.
        switch (_userSettingsService.UserSettings.LocalSettings.LiveStreaming)
        {
            case StreamingProtocol.TCP:
                streamPath = streamingInfo.RtspUri;
                break;
            case StreamingProtocol.HTTP:
                streamPath = streamingInfo.HttpUri;
                break;
            case StreamingProtocol.UDP:
            default:
                streamPath = streamingInfo.UdpUri;
                break;
        }

        streamPath = streamPath?.Insert(7, creds) ?? string.Empty;

        return streamPath;
    }

    private void GetMonitorInfoResponses(List<ResourceModel> resourceModels)
    {
        // Projects each AlarmMonitor resource field by field into a MonitorInfoResponse, with the
        // Id converted to a string.
        var monitorInfoResponses = resourceModels.Where(v => v.ResourceType == ResourceType.AlarmMonitor).Select(s =>
            new MonitorInfoResponse
            {
                ChangeIcon = s.ChangeIcon,
                ClientMachineName = s.ClientMachineName,
                Description = s.Description,
                DetachedViewId = s.DetachedViewId,
                Enabled = s.Enabled,
                EncoderOrder = s.EncoderOrder,
                Fixed = s.Fixed,
                GridId = s.GridId,
                Id = s.Id.ToString(),
                IsAutoLayout = s.IsAutoLayout,
                IsEnable = s.IsEnable,
                LayoutSetting = s.LayoutSetting,
                MonitorId = s.MonitorId,
                MonitorName = s.MonitorName,
                Name = s.Name,
                Permissions = s.Permissions,
                ResourceType = s.ResourceType,
                RestrictedPermissions = s.RestrictedPermissions,
                ShortcutNumber = s.ShortcutNumber,
                TileNumber = s.TileNumber,
                UserName = s.UserName,
                Visible = s.Visible,
                VmdcExtraData = s.VmdcExtraData
            }).ToList();
        _monitorInfoStream.OnNext(monitorInfoResponses);
    }

    private string GetPlayerCredential(Credentials? credential, bool encrypt = true)
    {
        // A credential without a password keeps its own username, or the default when it is null,
        // and uses the default password.
        var username = credential?.Username ?? "ADMIN";
        var password = "1234";

        if (!string.IsNullOrWhiteSpace(credential?.Password))
        {
            // The password field is expected in HTTP Basic form: "Basic " followed by the Base64
            // of "user:pass". The prefix is stripped, the rest decoded as UTF-8 and split on ':',
            // and GetCredential interprets the parts.
            var decodedCredential = credential.Password
                .Replace("Basic ", string.Empty);
            var recordingCred = Encoding.UTF8.GetString(Convert.FromBase64String(decodedCredential)).Split(":");
            var (user, pass) = GetCredential(recordingCred);
            username = user;
            password = pass;
        }

        // Without encryption both parts are only encoded. Either way the result ends in '@', ready
        // to be inserted in front of a URI host.
        if (!encrypt)
        {
            return CommonHelper.Encode(username) + ":" + CommonHelper.Encode(password) + "@";
        }

        return CommonHelper.EncryptAndEncode(username) + ":" +
               CommonHelper.EncryptAndEncode(password) + "@";
    }

    private async Task<List<RecordingDetails>> GetRecordingDetailList(string url)
    {
        // Polls the same URL until the server reports SearchState Completed. Every unfinished
        // result is collected, and the completed one is appended last.
        var recordingDetailList = new List<RecordingDetails>();
        RecordingDetails recDetails = null;
        try
        {
            recDetails = await _webApiClient.GetAsync<RecordingDetails>(url, CancellationToken.None)
                .ConfigureAwait(false);

            // A null poll result ends the loop. recDetails then stays null, and the method returns
            // null even if pages were collected.
            while (recDetails != null && recDetails.SearchState != SearchState.Completed.ToString())
            {
                recordingDetailList.Add(recDetails);
                recDetails =
                    await _webApiClient.GetAsync<RecordingDetails>(url, CancellationToken.None);
            }
        }
        catch (Exception e)
        {
        }

        // If a poll throws, recDetails still holds the previous result, which is added here.
        if (recDetails != null)
        {
            recordingDetailList.Add(recDetails);
            return recordingDetailList;
        }

        return null;
    }

    private string GetRecordingStreamUriWithCreds(RecordingStream? streamingInfo, string creds)
    {
        var streamPath = string.Empty;

        if (streamingInfo is null)
        {
            return streamPath;
        }

        // For playback, only HTTP selects the HTTP URI; UDP, TCP and any other setting select the
        // RTSP URI.
        switch (_userSettingsService.UserSettings.LocalSettings.PlaybackStreaming)
        {
            case StreamingProtocol.HTTP:
                streamPath = streamingInfo.HttpUri;
                break;
            case StreamingProtocol.UDP:
            case StreamingProtocol.TCP:
            default:
                streamPath = streamingInfo.RtspUri;
                break;
        }

        streamPath = streamPath?.Insert(7, creds) ?? string.Empty;

        return streamPath;
    }

    private void GetResourceShortcuts()
    {
        // Empty publications are skipped, so CleanResources does not clear the shortcuts through
        // this path; it publishes an empty shortcut list itself.
        ResourceStream.Where(s => s.Any()).Subscribe(x =>
        {
            var shortcuts = x
                .Where(v => ValidateShortcutResource(v.ResourceType))
                .Select(s => new ResourceShortcut
                {
                    Name = s.Name,
                    ResourceId = s.Id,
                    ShortcutNumber = long.TryParse(s.ShortcutNumber?.ToString(), out var shortcutNumber)
                        ? shortcutNumber
                        : null,
                    ResourceModelType = s.ResourceType
                }).ToList();
            // An empty result is not published, and the previous shortcuts remain.
            if (shortcuts.Any())
            {
                _resourceShortcuts.OnNext(shortcuts);
            }
        });
    }

    private async Task GetVaxPartnerUserIds(List<ExternalPartner> partners)
    {
        var vaxPartnerUsers = new List<VaxPartnerUser>();
        // One request per partner is made concurrently. The results are merged into one list, and
        // the list is published once after all requests finish.
        await Task.WhenAll(
            partners.Select(async partner =>
            {
                var url = string.Format("/AppServer/api/v1/partners/{0}/users", partner.Id);
                var fetchedVaxPartnerUsers = await _webApiClient.GetAsync<List<VaxPartnerUser>>(url, CancellationToken.None)
                    .ConfigureAwait(false);
                if (fetchedVaxPartnerUsers != null)
                {
                    fetchedVaxPartnerUsers.ForEach(user =>
                    {
                        // Duplicate detection relies on VaxPartnerUser's own equality.
                        if (!vaxPartnerUsers.Contains(user))
                        {
                            vaxPartnerUsers.Add(user);
                        }
                    });
                }
            }).ToList()
        );
        _vaxPartnerUsers.OnNext(vaxPartnerUsers);
    }

    private async Task LoadAiServersInfo()
    {
        // get response results for each analytics server types
        var results = await Task.WhenAll(
            Enum.GetValues<VideoAIServerType>()
                .Select(GetVideoAnalyticsServerInfo)
        );
        // The list is cleared only after every request has returned, and then filled with the
        // non-null servers from the non-empty results.
        _videoAiServers.Clear();
        // aggregate to master list
        foreach (var result in results.Where(result => result is { Count: > 0 }))
        {
            _videoAiServers.AddRange(result.Where(r => r != null));
        }
    }


    private void LoadAsyncResources()
    {
        // Starts the layout load without waiting for it.
        var taskLayout = LoadLayouts();
        Task.WhenAny(taskLayout);
    }

    private async Task LoadAudioStreams()
    {
        var data = new List<AudioStream>();

        // audio streams
        var url = "/AppServer/api/v1/audio-streams";
        var audioStreams = await _webApiClient.GetAsync<List<AudioStream>>(url,
            CancellationToken.None).ConfigureAwait(false);
        if (audioStreams is not null)
        {
            audioStreams.ForEach(v =>
            {
                // Streams are appended to the existing lists without clearing first, unlike
                // DoLoadVideoStreams.
                if (_audioStreams.TryGetValue(v.SourceId, out var streamList))
                {
                    streamList.Add(v);
                }
                else
                {
                    _audioStreams.Add(v.SourceId, [v]);
                }
            });
            data.AddRange(audioStreams);
        }

        // output audio streams
        var speakerStreams = await LoadSpeakerStreams();
        // Speaker streams exist only when the server supports two-way audio, so null here simply
        // means that feature is off.
        if (speakerStreams is not null)
        {
            speakerStreams.ForEach(v =>
            {
                if (_audioStreams.TryGetValue(v.SourceId, out var streamList))
                {
                    streamList.Add(v);
                }
                else
                {
                    _audioStreams.Add(v.SourceId, [v]);
                }
            });
            data.AddRange(speakerStreams);
        }

        // The combined list is published only when at least one stream was loaded.
        if (data.Any())
        {
            _audioStreamUpdates.OnNext(data);
        }
    }

    private async Task LoadCmsResource()
    {
        var url = "/AppServer/api/v1/cms-resource";
        var resources = await _webApiClient.GetAsync<List<ResourceModel>>(url,
            CancellationToken.None).ConfigureAwait(false);
        // Each of these loaders publishes only a non-null response, so a null response leaves
        // subscribers with the previous list.
        if (resources is not null)
        {
            _cmsResources.OnNext(resources);
        }
    }

    private async Task LoadDigitalInputs()
    {
        var url = "/AppServer/api/v1/digital-inputs";
        var resources = await _webApiClient.GetAsync<List<ResourceModel>>(url,
            CancellationToken.None).ConfigureAwait(false);
        if (resources is not null)
        {
            _digitalResources.OnNext(resources);
        }
    }

    private async Task LoadExternalEventResources()
    {
        var url = "/AppServer/api/v1/external-events";
        var resources = await _webApiClient.GetAsync<List<ExternalEventListener>>(url,
            CancellationToken.None).ConfigureAwait(false);
        if (resources is not null)
        {
            _externalEvents.OnNext(resources);
        }
    }

    private async Task LoadLayouts()
    {
        var url = "/AppServer/api/v1/layouts";
        var layouts = await _webApiClient.GetAsync<List<BaseResource>>(url,
            CancellationToken.None).ConfigureAwait(false);
        if (layouts is not null)
        {
            _layoutResources.OnNext(layouts);
        }
    }

    private async Task LoadRelayOutputs()
    {
        var url = "/AppServer/api/v1/relay-outputs";
        var resources = await _webApiClient.GetAsync<List<ResourceModel>>(url,
            CancellationToken.None).ConfigureAwait(false);
        if (resources is not null)
        {
            _relayResources.OnNext(resources);
        }
    }

    private async Task LoadResourceGroups()
    {
        ResourceGroupModel? group = null;
        // Tree hierarchy V2 returns a flat list, which is linked into a tree here; older servers
        // return the finished tree from one call. Two-way audio support switches to the versioned
        // URL.
        if (_serverFeatures.TreeHierarchyV2Supported)
        {
            var url = _serverFeatures.TwoWayAudioSupported
                ? "/AppServer/api/v1/resource-groups/tree-all-resource-items/version/25.100"
                : "/AppServer/api/v1/resource-groups/tree-all-resource-items";
            var list = await _webApiClient.GetAsync<List<ResourceGroupModel>>(url, CancellationToken.None)
                .ConfigureAwait(false);
            if (list is null)
            {
                return;
            }

            // TryAdd keeps the first node when Ids repeat.
            Dictionary<Guid, ResourceGroupModel> hashMap = new Dictionary<Guid, ResourceGroupModel>();
            list.ForEach(v =>
            {
                hashMap.TryAdd(v.Id, v);
                // If several nodes lack a ParentId, the last one in the list becomes the root.
                if (!v.ParentId.HasValue)
                {
                    group = v;
                }
            });

            if (group is null)
            {
                return;
            }
            
            // Each node is appended to its parent's Children. For example, R with no parent and A
            // and B with parent R give R.Children = [A, B]. Nodes whose parent is missing from the
            // list stay unattached.
            list.ForEach(v =>
            {
                if (v.ParentId.HasValue && hashMap.TryGetValue(v.ParentId.Value, out var parent))
                {
                    parent.Children ??= [];
                    parent.Children.Add(v);
                }
            });
        }
        else
        {
            var url = "/AppServer/api/v1/resource-groups/tree";
            group = await _webApiClient.GetAsync<ResourceGroupModel>(url, CancellationToken.None).ConfigureAwait(false);
        }

        if (group is not null)
        {
            _cachedResourcesGroup.OnNext(group);
        }
    }

    private async Task<List<ResourceModel>> LoadResourceModels()
    {
        // Servers with two-way audio get the versioned resources URL.
        var url = _serverFeatures.TwoWayAudioSupported
            ? "/AppServer/api/v1/resources/version/25.100"
            : "/AppServer/api/v1/resources";
        var resources = await _webApiClient.GetAsync<List<ResourceModel>>(url,
            CancellationToken.None).ConfigureAwait(false);
        if (resources is not null)
        {
            // Map flags are computed before the list is returned and published, so subscribers
            // receive resources that already carry CanShowOnMap.
            EvaluateShowOnMap(resources);
        }

        return resources;
    }

    private async Task<List<ResourceModel>> LoadVideoResourceModels()
    {
        var url = "/AppServer/api/v1/videos";
        return await _webApiClient.GetAsync<List<ResourceModel>>(url,
            CancellationToken.None).ConfigureAwait(false);
    }

    private async Task<List<AudioStream>> LoadSpeakerStreams()
    {
        // Returns null when two-way audio is unsupported; LoadAudioStreams then loads only the
        // input audio streams.
        if (_serverFeatures.TwoWayAudioSupported)
        {
            var url = "/AppServer/api/v1/audio-out-streams";
            return await _webApiClient.GetAsync<List<AudioStream>>(url,
                CancellationToken.None).ConfigureAwait(false);
        }

        return null;
    }

    private void SubscribeSelf()
    {
        // These projected streams hand over copies of non-empty lists, so the mirrored fields are
        // private lists that the Add, Update and Delete handlers may change before republishing.
        ResourceStream.Subscribe(v => _resourceStreamModels = v);
        NvrStream.Subscribe(n => _nvrStreamModels = n);
        DevicesStream.Subscribe(n => _devicesStreamModels = n);

        ResourceGroupStream.Subscribe(v =>
        {
            _resourceGroupModel = v;
        });

        // EvaluateDeviceMap subscribes to the raw subject and so receives the published list
        // instance itself.
        _cachedResources.Subscribe(EvaluateDeviceMap);
    }

    /// <summary>
    /// Replaces the known resource of the same Id in the stream its type belongs to.
    /// </summary>
    public void UpdateResource(ResourceModel resourceModel)
    {
        // Digital inputs and relay outputs live in their own streams; every other type is replaced
        // in the main resource cache.
        switch (resourceModel.ResourceType)
        {
            case ResourceType.DigitalInput:
                UpdateResource(_digitalResources, resourceModel, _digitalResources.OnNext);
                break;
            case ResourceType.RelayOutput:
                UpdateResource(_relayResources, resourceModel, _relayResources.OnNext);
                break;
            default:
                UpdateCachedResource(_cachedResources, resourceModel);
                break;
        }
    }

    private void UpdateCachedResource(IObservable<List<ResourceModel>> observable,
        ResourceModel resourceModel)
    {
        // _cachedResources replays its last list synchronously, and that shared instance is
        // changed in place and published again. An Id that is not cached changes nothing and
        // publishes nothing.
        observable.Take(1).Subscribe(v =>
        {
            var stream = v.FirstOrDefault(i => i.Id == resourceModel.Id);
            if (stream is not null)
            {
                // The replaced resource moves to the end of the list.
                v.Remove(stream);
                v.Add(resourceModel);
                if (resourceModel.ResourceType == ResourceType.AlarmMonitor)
                {
                    // The alarm list is rebuilt only when the updated resource is itself an alarm
                    // monitor.
                    _alarmResourceStream.OnNext(v.Where(k => k.ResourceType == ResourceType.AlarmMonitor).ToList());
                }

                _cachedResources.OnNext(v);
                if (resourceModel.ResourceType == ResourceType.View)
                {
                    ViewStream.OnNext(v);
                }
            }
        });
    }

    private void UpdateResource(IObservable<List<ResourceModel>> observable, ResourceModel resourceModel,
        Action<List<ResourceModel>> notify)
    {
        // The stream's last list is edited in place and handed to notify. An unknown Id leaves the
        // stream without a new publication.
        observable.Take(1).Subscribe(v =>
        {
            var stream = v.FirstOrDefault(i => i.Id == resourceModel.Id);
            if (stream is not null)
            {
                v.Remove(stream);
                v.Add(resourceModel);
                notify.Invoke(v);
            }
        });
    }

    #endregion

    #region Fields

    /// <summary>
    /// The format used by GetLatestRecordingTime for recording timestamps.
    /// </summary>
    public const string RecDatetimeFormat = "yyyyMMddTHHmmss.ffffZ";

    /// <summary>
    /// Both limits are sent with every poll in GetRecordingSections searches.
    /// </summary>
    private const int MaxResults = 100;
    private const int MinResults = 100;
    /// <summary>
    /// The operation value that SelectPTZPresetTour sends to start a tour.
    /// </summary>
    private const string StartKey = "Start";
    private readonly IAuthService _authService;
    private readonly IAuthZService _authZService;

    private readonly ISystemLogger _logger;
    private readonly IUserSettingsService _userSettingsService;

    private readonly IWebApiClient _webApiClient;

    private List<Nvr> _nvrStreamModels;
    private Dictionary<Guid, List<Guid>> _resourceDeviceMap;
    private ServerFeatures _serverFeatures;
    /// <summary>
    /// Holds the pending video stream load that LoadVideoStreams callers await. It is replaced only
    /// after it completes.
    /// </summary>
    private TaskCompletionSource _tcs;
    private ResourceGroupModel _resourceGroupModel;

    /// <summary>
    /// Receives every device list published by the load, clean, add, update and delete paths.
    /// </summary>
    public readonly ReplaySubject<List<Device>> _cachedDevices = new(1);
    private readonly ReplaySubject<List<ResourceModel>> _alarmResourceStream = new(1);
    /// <summary>
    /// A ReplaySubject created without a size replays every value it has published to each new
    /// subscriber.
    /// </summary>
    private readonly ReplaySubject<Dictionary<Guid, ArchiveJob>> _archiveTaskJobUpdated = new();
    private readonly ConcurrentDictionary<Guid, List<RecordingStream>> _audioRecordingCache = new();
    /// <summary>
    /// Audio streams keyed by source id. Each list is changed in place by the update methods and
    /// handed out as is by GetAudioStream.
    /// </summary>
    private readonly Dictionary<Guid, List<AudioStream>> _audioStreams = new(0);
    private readonly ReplaySubject<List<AudioStream>> _audioStreamUpdates = new(1);
    private readonly Subject<Tuple<Guid, BookmarkDetails>> _bookmarkUpdates = new();
    private readonly ReplaySubject<List<Nvr>> _cachedNvrs = new(1);
    private readonly ReplaySubject<List<RecordingStorage>> _cachedNvrStorage = new();
    private readonly ReplaySubject<List<ResourceModel>> _treeResourceStream = new(1);
    private readonly ReplaySubject<List<ResourceModel>> _cachedResources = new(1);
    private readonly ReplaySubject<ResourceGroupModel?> _cachedResourcesGroup = new(1);
    private readonly ReplaySubject<List<VideoAIServerInfo>> _cachedVideoAiServers = new(1);

    private readonly Subject<List<ResourceModel>> _cmsResources = new();
    private readonly Subject<NotificationPayload<Device>> _deviceUpdates = new();
    private readonly ReplaySubject<List<ResourceModel>> _digitalResources = new(1);
    /// <summary>
    /// Maps event names to the resource ids that AddEventReferenceData attaches to them.
    /// </summary>
    private readonly Dictionary<string, List<Guid>> _eventReferenceData = new();

    private readonly ReplaySubject<List<ExternalEventListener>> _externalEvents = new(1);
    private readonly ReplaySubject<List<ExternalPartner>> _externalPartners = new(1);
    
    private readonly ReplaySubject<List<BaseResource>> _layoutResources = new(1);
    private readonly Subject<List<MonitorInfoResponse>> _monitorInfoStream = new();
    private readonly Subject<NotificationPayload<Nvr>> _nvrUpdates = new();
    /// <summary>
    /// The fixed ids that AddEventReferenceData groups under its event names.
    /// </summary>
    private readonly Guid _openAlarmCountId = Guid.Parse("7ea4b842-5fd5-4f09-be79-928aebf5718f");
    private readonly ReplaySubject<List<ResourceModel>> _relayResources = new(1);
    private readonly Subject<Guid> _resourceAudioStreamUpdates = new();
    private readonly ReplaySubject<List<ResourceShortcut>> _resourceShortcuts = new(1);
    private readonly Subject<Guid> _resourceVideoStreamUpdates = new();
    /// <summary>
    /// Guards only the check and creation of _tcs in LoadVideoStreams.
    /// </summary>
    private readonly object _syncRoot = new();
    private readonly Guid _uppDateExpirationId = Guid.Parse("241ed8bb-01d2-4e6e-9c07-da8ff584b4eb");
    private readonly ReplaySubject<List<VaxPartnerUser>> _vaxPartnerUsers = new(1);
    /// <summary>
    /// LoadAiServersInfo clears and refills this list, and GetVideoAnalyticsServer searches it.
    /// </summary>
    private readonly List<VideoAIServerInfo> _videoAiServers = [];
    /// <summary>
    /// Video streams keyed by source id. DoLoadVideoStreams rebuilds them, and UpdateStreamList,
    /// UpdateChangedStreamList and UpdateDeleteStreams change them in place.
    /// </summary>
    private readonly Dictionary<Guid, List<VideoStream>> _videoStreams = new(0);
    private readonly ReplaySubject<List<VideoStream>> _videoStreamUpdates = new(1);
    private readonly Guid _vmsAlarmDataBaseStatusId = Guid.Parse("907c2ac2-206e-4a88-bf00-58f222092378");
    private readonly Guid _vmsArchiveDataBaseStatusId = Guid.Parse("a5db0a20-38ec-4e72-9a32-78c969597d8a");
    private readonly Guid _vmsDashBoardDataBaseStatusId = Guid.Parse("897c2ac2-206e-4a88-bf00-58f222092377");
    private readonly Guid _vmsDataBaseStatusId = Guid.Parse("887c2ac2-206e-4a88-bf00-58f222092376");
    private readonly Guid _vmsPartnerDataBaseStatusId = Guid.Parse("917c2ac2-206e-4a88-bf00-58f222092379");
    private List<Device> _devicesStreamModels = [];
    private List<ExternalPartner> _externalPartnersList = [];
    /// <summary>
    /// Each OnNext is a load request for the sampler in the constructor. The value carries no
    /// meaning; only the emission counts.
    /// </summary>
    private Subject<int> _loadVideoResourceReqs = new();
    private List<ResourceModel> _resourceStreamModels = [];

    #endregion
}
