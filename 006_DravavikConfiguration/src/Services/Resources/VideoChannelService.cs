/*
 * Exposes the app server's video-related REST endpoints as async methods over IWebApiClient: PTZ
 * presets and preset tours, video streams and their options, streaming protocols, imaging and
 * rotation settings, export destination, access controls, event servers, the email server and
 * video analytics servers. Most methods build a URL from a resource or stream id, call the client
 * with no cancellation and return its result unchanged. Preset reads and PTZ moves go through the
 * resource service instead, dewarp data comes from the player service, and stream lists come from
 * the resource service, sorted by pixel count. A two-way-audio flag fed by the app version
 * handler's feature stream chooses which video properties endpoint is used.
 * UpdateAndGetVideoStream chains a settings post with a lookup of the stream whose id that post
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using Newtonsoft.Json;
using Microsoft.Win32;
using System.Threading.Tasks;
using Unity;
using Dravavik.Common.Contracts;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using System.Text.Json;
using Dravavik.Common.Extensions;
using JsonSerializer = Newtonsoft.Json.JsonSerializer;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.Models.Configuration;

namespace Dravavik.Configuration.Services.Resources
{
    public class VideoChannelService : IVideoChannelService
    {
        private readonly IPlayerService _playerService;
        private readonly IResourceService _resourceService;
        private readonly IWebApiClient _webApiClient;
        /// <summary>
        /// False until the supported-features stream first emits, so calls made before that use the
        /// unversioned video endpoint.
        /// </summary>
        private bool _isTwoWayAudioSupported;

        public VideoChannelService(IWebApiClient webApiClient, IResourceService resourceService, IPlayerService playerService,
            IAppVersionHandler appVersionHandler)
        {
            this._webApiClient = webApiClient;
            _resourceService = resourceService;
            _playerService = playerService;
            // Each emission overwrites the flag with that feature set's value, so the endpoint
            // choice follows the latest features published. The subscription is kept for as long
            // as the stream holds it.
            appVersionHandler.SupportedFeaturesStream.Subscribe(v => _isTwoWayAudioSupported = v.TwoWayAudioSupported);
        }


        public async Task<PresetDetails> AddPtzPreset(string presetName, Guid Id)
        {
            // The anonymous object is serialized as the request body, so its property name,
            // PresetName, is the field the server receives.
            var presetRequest = new { PresetName = presetName };
            string apiUrl = $"/AppServer/api/v1/videos/{Id}/ptz/presets";
            // The server's response is deserialized into the new preset's details.
            return await _webApiClient.PostAsync<PresetDetails, object>(apiUrl, presetRequest, CancellationToken.None);
        }
        public async Task<string> AddPtzTour(string tourName, Guid Id)
        {
            // A tour is created with an empty preset list; presets are added later through
            // UpdatePtzTour.
            var presetRequest = new { TourName = tourName, Presets = Array.Empty<Presets>() };
            string apiUrl = $"/AppServer/api/v1/videos/{Id}/ptz/preset-tours";
            var result = await this._webApiClient.PutAsync<string, object>(apiUrl, presetRequest, CancellationToken.None);
            // The response string is itself JSON text, so it is deserialized once more to unwrap a
            // quoted string, e.g. "\"tour1\"" becomes tour1. A null response is returned as null.
            return result != null ? JsonConvert.DeserializeObject<string>(result) : result;
        }
        public async Task<bool> DeletePtzPreset(string presetToken, Guid Id)
        {
            // The token goes into the query string as given, e.g. token T1 gives
            // ".../videos/{Id}/ptz/presets?presetToken=T1".
            string apiUrl = $"/AppServer/api/v1/videos/{Id}{string.Format("/ptz/presets?presetToken={0}", presetToken)}";
            return await this._webApiClient.DeleteAsync(apiUrl, CancellationToken.None);
        }
        public async Task<bool> DeletePtzTourPreset(string tourToken, Guid Id)
        {
            // Works like DeletePtzPreset, but the token is sent under presetTourToken to the
            // preset-tours path.
            string apiUrl = $"/AppServer/api/v1/videos/{Id}{string.Format("/ptz/preset-tours?presetTourToken={0}", tourToken)}";
            return await this._webApiClient.DeleteAsync(apiUrl, CancellationToken.None);
        }
        public async Task<bool> DeleteVideoStreamById(Guid streamId)
        {
            const string API = "/AppServer/api/v1/video-streams/{0}";
            string url = string.Format(API, streamId);
            return await this._webApiClient.DeleteAsync(url, CancellationToken.None);
        }
        public async Task<bool> EditPtzPreset(string presetToken, Guid Id)
        {
            // This sends the same request as GoToPtzPreset: a post to the goto endpoint carrying
            // only the token.
            var presetRequest = new { Token = presetToken };
            string apiUrl = $"/AppServer/api/v1/videos/{Id}/ptz/presets/goto";
            return await _webApiClient.PostAsync<object>(apiUrl, presetRequest, CancellationToken.None);
        }
        public async Task<List<CompatibleStreamingOption>> GetCompatibleStreamingOptions(Guid resourceId)
        {
            const string API = "/AppServer/api/v1/videos/{0}/compatible-options";
            string url = string.Format(API, resourceId);
            return await this._webApiClient.GetAsync<List<CompatibleStreamingOption>>(url, CancellationToken.None);
        }
        /// <summary>
        /// The Guid is passed as a string because the resource service takes string ids; the same
        /// conversion is used for the other calls that go through it.
        /// </summary>
        public async Task<List<PresetDetails>> GetPresets(Guid Id)
        {
            return await _resourceService.GetPresets(Id.ToString(), CancellationToken.None).ConfigureAwait(false);
        }
        public async Task<List<PTZPresetTourDetails>> GetPresetTourDetails(Guid Id)
        {
            return await this._resourceService.GetPresetTourDetails(Id.ToString(), CancellationToken.None).ConfigureAwait(false);
        }
        public async Task<ResourceModel> GetResourceById(Guid id)
        {
            const string API = "/AppServer/api/v1/resources/{0}";
            string url = string.Format(API, id);
            return await this._webApiClient.GetAsync<ResourceModel>(url, CancellationToken.None).ConfigureAwait(false);
        }
        public async Task<StreamingOptions> GetStreamingOptions(Guid StreamId)
        {
            // Stream options are read under "/video-streams/", while GetVideoStreamById reads the
            // stream itself under "/streams/".
            const string API = "/AppServer/api/v1/video-streams/{0}/options";
            string url = string.Format(API, StreamId);
            return await this._webApiClient.GetAsync<StreamingOptions>(url, CancellationToken.None).ConfigureAwait(false);
        }
        public async Task<StreamComProtocol> GetStreamingProtocol(Guid Id)
        {
            // The same path serves the read here and the write in UpdateStreamingProtocol.
            const string API = "/AppServer/api/v1/videos/{0}/streaming-protocol";
            string url = string.Format(API, Id);
            return await this._webApiClient.GetAsync<StreamComProtocol>(url, CancellationToken.None).ConfigureAwait(false);
        }
        public async Task<VideoStream> GetVideoStreamById(string streamId)
        {
            const string API = "/AppServer/api/v1/streams/{0}";
            string url = string.Format(API, streamId);
            return await this._webApiClient.GetAsync<VideoStream>(url, CancellationToken.None).ConfigureAwait(false);
        }
        public async Task<List<VideoStream>> GetVideoResourceStreams(Guid id)
        {
            const string API = "/AppServer/api/v1/resources/{0}/streams";
            string url = string.Format(API, id);
            return await this._webApiClient.GetAsync<List<VideoStream>>(url, CancellationToken.None).ConfigureAwait(false);
        }
        public List<VideoStream> GetVideoStreams(Guid resourceId)
        {
            var streams = this._resourceService.GetVideoStream(resourceId);
            // Highest resolution first, e.g. a 1920x1080 stream (2,073,600 pixels) sorts before
            // 1280x720 (921,600). If the resource service returns null, null is returned rather
            // than an empty list.
            return streams?.OrderByDescending((o) => o.ResolutionX * o.ResolutionY).ToList();
        }

        public async Task<bool> GoToPtzPreset(string presetToken, Guid Id)
        {
            var presetRequest = new { Token = presetToken };
            string apiUrl = $"/AppServer/api/v1/videos/{Id}/ptz/presets/goto";
            return await this._webApiClient.PostAsync<object>(apiUrl, presetRequest, CancellationToken.None).ConfigureAwait(false);
        }

        public async Task<bool> PTZTourPlayPausePreset(string tourToken, string operationType, Guid Id)
        {
            var presetTour = new { OperationType = operationType, PresetTourToken = tourToken };
            string apiUrl = $"/AppServer/api/v1/videos/{Id}/ptz/preset-tours/start";
            return await this._webApiClient.PostAsync<object>(apiUrl, presetTour, CancellationToken.None).ConfigureAwait(false);
        }

        public async Task<bool> SavePtzPreset(PresetDetails presetDetails, Guid Id)
        {
            string apiUrl = $"/AppServer/api/v1/videos/{Id}/ptz/presets";
            return await this._webApiClient.PutAsync<PresetDetails>(apiUrl, presetDetails, CancellationToken.None).ConfigureAwait(false);
        }
        public async Task SetVideoStreamMove(Guid id, float x, float y, float zoom)
        {
            await this._resourceService.SetVideoStreamMove(id.ToString(), x, y, zoom).ConfigureAwait(false);
        }
        public async Task StopVideoStreamMove(Guid id)
        {
            await this._resourceService.StopVideoStreamMove(id.ToString()).ConfigureAwait(false);
        }
        public async Task<VideoStream> UpdateAndGetVideoStream(OptionSettingsUpdateModel optionSetting, Guid resourceId)
        {
            // The settings post returns the id of the resulting stream as a string.
            var videoStream = await this.UpdateStreamingSetting(optionSetting, resourceId).ConfigureAwait(false);
            // A null, empty or whitespace id means there is no stream to look up, so null is
            // returned without a second request. Otherwise the stream is fetched by that id.
            return string.IsNullOrWhiteSpace(videoStream) ? null : await this.GetVideoStreamById(videoStream);
        }
        /// <summary>
        /// The whole tour, including its preset list, is written back with a PUT to the
        /// preset-tours collection of that video.
        /// </summary>
        public async Task<bool> UpdatePtzTour(PTZPresetTourDetails tours, Guid Id)
        {
            string apiUrl = $"/AppServer/api/v1/videos/{Id}/ptz/preset-tours";
            return await this._webApiClient.PutAsync<PTZPresetTourDetails>(apiUrl, tours, CancellationToken.None).ConfigureAwait(false);
        }
        public async Task<bool> UpdateStreamingProtocol(StreamComProtocol streamComProtocol,
          Guid Id)
        {
            const string API = "/AppServer/api/v1/videos/{0}/streaming-protocol";
            string url = string.Format(API, Id);
            return await this._webApiClient.PutAsync(url, streamComProtocol, CancellationToken.None).ConfigureAwait(false);
        }
        /// <summary>
        /// Reads the full system default settings, not just a protocol value, and
        /// UpdateNetworkStreamingProtocol writes the whole object back.
        /// </summary>
        public async Task<SystemDefaultSettings> GetNetworkStreamingProtocol()
        {
            const string API = "/AppServer/api/v1/system-default-settings";
            return await this._webApiClient.GetAsync<SystemDefaultSettings>(API, CancellationToken.None).ConfigureAwait(false);
        }
        public async Task<bool> UpdateNetworkStreamingProtocol(SystemDefaultSettings systemDefaultSettings)
        {
            const string API = "/AppServer/api/v1/system-default-settings";
            return await this._webApiClient.PutAsync(API, systemDefaultSettings, CancellationToken.None).ConfigureAwait(false);
        }
        public async Task<string> UpdateStreamingSetting(OptionSettingsUpdateModel optionSetting,
          Guid resourceId)
        {
            // A POST to the video resource itself. Its string result is what
            // UpdateAndGetVideoStream treats as a stream id.
            const string API = "/AppServer/api/v1/videos/{0}";
            string url = string.Format(API, resourceId);
            return await this._webApiClient.PostAsync<string, OptionSettingsUpdateModel>(url, optionSetting, CancellationToken.None).ConfigureAwait(false);
        }
        public async Task<bool> UpdateVideoRecordingSetting(RecordingSetting recordingSetting,
           Guid resourceId)
        {
            const string API = "/AppServer/api/v1/videos/{0}/recording-settings";
            string url = string.Format(API, resourceId);
            return await this._webApiClient.PutAsync(url, recordingSetting, CancellationToken.None).ConfigureAwait(false);
        }
        public async Task<bool> UpdateVideoStream(OptionSettings stream,
          Guid streamId)
        {
            // Unlike UpdateStreamingSetting, this targets one stream by its own id and returns
            // only the client's bool.
            const string API = "/AppServer/api/v1/video-streams/{0}";
            string url = string.Format(API, streamId);
            return await this._webApiClient.PutAsync(url, stream, CancellationToken.None).ConfigureAwait(false);
        }


        public async Task<MaxPreset> GetMaxPreset(Guid Id)
        {
            const string API = "/AppServer/api/v1/videos/{0}/ptz/presets/max";
            string url = string.Format(API, Id);
            return await this._webApiClient.GetAsync<MaxPreset>(url, CancellationToken.None).ConfigureAwait(false);
        }

        #region Video Resource services

        public async Task<VideoResourceModel> GetVideoChannelProperties(Guid resourceId)
        {
            // When two-way audio is supported, the versioned path is used. Example: id X and the
            // flag set gives "/AppServer/api/v1/videos/X/version/25.100"; with the flag clear it
            // gives "/AppServer/api/v1/videos/X".
            var url = string.Format(_isTwoWayAudioSupported ? "/AppServer/api/v1/videos/{0}/version/25.100" : "/AppServer/api/v1/videos/{0}", resourceId);
            return await this._webApiClient.GetAsync<VideoResourceModel>(url, CancellationToken.None).ConfigureAwait(false);
        }

        public async Task<bool> UpdateVideoChannelProperties(VideoResourceModel videoResourceModel)
        {
            // The same flag check as the read, so properties are written to the same path format
            // they were read from.
            var url = string.Format(_isTwoWayAudioSupported ? "/AppServer/api/v1/videos/{0}/version/25.100" : "/AppServer/api/v1/videos/{0}", videoResourceModel.Id);
            return await this._webApiClient.PutAsync(url, videoResourceModel, CancellationToken.None).ConfigureAwait(false);
        }

        public async Task<PictureSettingOptionsModel> GetPictureSettingOptions(string resourceId)
        {
            // Takes the id as a string and formats it into the path as given; the rotation methods
            // below work the same way.
            const string API = "/AppServer/api/v1/videos/{0}/imaging-settings/options";
            string url = string.Format(API, resourceId);
            return await this._webApiClient.GetAsync<PictureSettingOptionsModel>(url, CancellationToken.None).ConfigureAwait(false);
        }

        public async Task<PictureSettingModel> GetPictureSetting(string resourceId)
        {
            const string API = "/AppServer/api/v1/videos/{0}/imaging-settings";
            string url = string.Format(API, resourceId);
            return await this._webApiClient.GetAsync<PictureSettingModel>(url, CancellationToken.None).ConfigureAwait(false);
        }

        public async Task<bool> UpdatePictureSetting(string resourceId, PictureSettingModel pictureSetting)
        {
            const string API = "/AppServer/api/v1/videos/{0}/imaging-settings";
            string url = string.Format(API, resourceId);
            return await this._webApiClient.PutAsync(url, pictureSetting, CancellationToken.None).ConfigureAwait(false);
        }

        public async Task<RotationOptionsModel> GetRotationOptions(string resourceId)
        {
            const string API = "/AppServer/api/v1/videos/{0}/rotation/options";
            string url = string.Format(API, resourceId);
            return await this._webApiClient.GetAsync<RotationOptionsModel>(url, CancellationToken.None).ConfigureAwait(false);
        }

        public async Task<RotationModel> GetRotation(string resourceId)
        {
            const string API = "/AppServer/api/v1/videos/{0}/rotation";
            string url = string.Format(API, resourceId);
            return await this._webApiClient.GetAsync<RotationModel>(url, CancellationToken.None).ConfigureAwait(false);
        }

        public async Task<bool> UpdateRotation(string resourceId, RotationModel rotation)
        {
            const string API = "/AppServer/api/v1/videos/{0}/rotation";
            string url = string.Format(API, resourceId);
            return await this._webApiClient.PutAsync(url, rotation, CancellationToken.None).ConfigureAwait(false);
        }
        /// <summary>
        /// With the default int.MaxValue, no timeout is applied and the player service receives
        /// CancellationToken.None.
        /// </summary>
        public async Task<ViewConfig[]> GetDewarpPayload(string sessionId, ViewType viewType, int timeout = int.MaxValue)
        {
            var tokenSource = CancellationToken.None;
            if (timeout != int.MaxValue)
            {
                CancellationTokenSource cts = new CancellationTokenSource();
                // CancelAfter takes milliseconds, so a timeout of 5000 cancels the token about
                // five seconds after this call.
                cts.CancelAfter(timeout);
                tokenSource = cts.Token;
            }
            return await _playerService.GetDewarpContent(sessionId, viewType, tokenSource);
        }

        #endregion

        #region Export Media Configuration

        public async Task<string> GetExportMediaDestinationPath()
        {
            return await this._webApiClient.GetAsync<string>("/AppServer/api/v1/export-media/destination-path", CancellationToken.None).ConfigureAwait(false);
        }

        public async Task<bool> UpdateExportMediaDestinationPath(ExportDrivePathUpdate model)
        {
            // The first type argument is the response type, as in the PostAsync calls above, so
            // the result is the bool read from the response body.
            return await this._webApiClient.PutAsync<bool, ExportDrivePathUpdate>("/AppServer/api/v1/export-media/destination-path", model, CancellationToken.None).ConfigureAwait(false);
        }

        #endregion

        #region Access Control System Config
        public async Task<AddResponseModel> AddVaxData(VaxUpdateModels model)
        {
            return await this._webApiClient.PostAsync<AddResponseModel, VaxUpdateModels>("/AppServer/api/v1/access-controls", model, CancellationToken.None).ConfigureAwait(false);
        }

        public async Task<bool> UpdateVaxData(VaxUpdateModel model, Guid id)
        {
            // Interpolating the literal gives "/AppServer/api/v1/access-controls/{id}". The delete
            // below builds the same path.
            var url = $"{"/AppServer/api/v1/access-controls"}/{id}";
            return await this._webApiClient.PutAsync(url, model, CancellationToken.None).ConfigureAwait(false);
        }

        public async Task<List<VaxModel>> GetVaxModelData(Guid? id)
        {
            // Without an id, the whole access-control list is fetched.
            if (id == null)
            {
                return await this._webApiClient.GetAsync<List<VaxModel>>("/AppServer/api/v1/access-controls", CancellationToken.None).ConfigureAwait(false);
            }

            var url = $"{"/AppServer/api/v1/access-controls"}/{id}";
            // With an id, a single record is read and wrapped in a one-item list, so callers
            // handle one return type.
            var vaxModel = await this._webApiClient.GetAsync<VaxModel>(url, CancellationToken.None).ConfigureAwait(false);

            if (vaxModel != null)
            {
                return new List<VaxModel> { vaxModel };
            }

            // A missing record yields null here, not an empty list.
            return null;
        }

        public async Task<bool> DeleteVaxModelData(Guid id)
        {
            var url = $"{"/AppServer/api/v1/access-controls"}/{id}";
            return await this._webApiClient.DeleteAsync(url, CancellationToken.None).ConfigureAwait(false);
        }
        #endregion

        #region Vax Configuration
        public async Task<AddResponseModel> UpdateEventServerData(VaxUpdateModels model)
        {
            return await this._webApiClient.PostAsync<AddResponseModel, VaxUpdateModels>("/AppServer/api/v1/event-servers", model, CancellationToken.None).ConfigureAwait(false);
        }

        public async Task<List<VaxModel>> GetEventServerData(Guid? id)
        {
            // Both branches read the response as a list, unlike GetVaxModelData, which reads a
            // single object when an id is given.
            var url = id == null ? "/AppServer/api/v1/event-servers" : $"{"/AppServer/api/v1/event-servers"}/{id}";
            return await this._webApiClient.GetAsync<List<VaxModel>>(url, CancellationToken.None).ConfigureAwait(false);
        }

        public async Task<bool> DeleteEventServerModelData(Guid id)
        {
            var url = $"{"/AppServer/api/v1/event-servers"}/{id}";
            return await this._webApiClient.DeleteAsync(url, CancellationToken.None).ConfigureAwait(false);
        }
        #endregion

        #region Email Config
        public async Task<ErrorModel> UpdateEmailServerData(EmailServerSettingUpdateModel model)
        {
            // Only this call passes the extra true argument to the client; the result is read as
            // an ErrorModel.
            return await this._webApiClient.PostAsync<ErrorModel, EmailServerSettingUpdateModel>("/AppServer/api/v1/email-server/settings", model, CancellationToken.None, true).ConfigureAwait(false);
        }

        public async Task<ResponseModel<ResponseStatus, ErrorModel>> SendTestMail(TestEMailModel model)
        {
            // The status and the error model come back together in one response model, so the
            // caller can check both.
            return await this._webApiClient.PostAsyncWithErrorResponse<ResponseStatus, ErrorModel, TestEMailModel>("/AppServer/api/v1/email-server/test", model, CancellationToken.None).ConfigureAwait(false);
        }

        public async Task<bool> DeleteEmailServerModelData()
        {
            // There is no id: the single email server settings resource is deleted.
            return await this._webApiClient.DeleteAsync("/AppServer/api/v1/email-server/settings", CancellationToken.None).ConfigureAwait(false);
        }

        public async Task<EmailServerSettingUpdateModel> GetEmailServerSetting()
        {
            // The same path is read as a single object here and as a list in
            // GetEmailServerSettingList.
            return await this._webApiClient.GetAsync<EmailServerSettingUpdateModel>("/AppServer/api/v1/email-server/settings", CancellationToken.None).ConfigureAwait(false);
        }

        public async Task<List<EmailServerSettingUpdateModel>> GetEmailServerSettingList()
        {
            return await this._webApiClient.GetAsync<List<EmailServerSettingUpdateModel>>("/AppServer/api/v1/email-server/settings", CancellationToken.None).ConfigureAwait(false);
        }
        #endregion

        #region VAS Server

        public async Task<bool> UpdateVasServerData(VasServerSettingUpdateModel model)
        {
            // The response body is read as a bool.
            return await this._webApiClient.PostAsync<bool, VasServerSettingUpdateModel>("/AppServer/api/v1/video-analytics-servers", model, CancellationToken.None).ConfigureAwait(false);
        }

        public async Task<bool> DeleteVasServerModelData()
        {
            // The delete targets the collection path itself, with no server id.
            return await this._webApiClient.DeleteAsync("/AppServer/api/v1/video-analytics-servers", CancellationToken.None).ConfigureAwait(false);
        }

        /// <summary>
        ///  Get the VasServerSetting for the admin configuration
        /// </summary>
        public async Task<List<VideoAIServerInfo>> GetVasServerSettings()
        {
            return await this._webApiClient.GetAsync<List<VideoAIServerInfo>>("/AppServer/api/v1/video-analytics-servers", CancellationToken.None).ConfigureAwait(false);
        }

        #endregion

        #region VAS Sync

        public async Task<ErrorModel> VasServerSync(Guid id)
        {
            var url = string.Format("/AppServer/api/v1/video-analytics-sources-sync/{0}", id);
            // The sync is triggered by a PUT with no body; the response is read as an ErrorModel.
            return await this._webApiClient.PutAsync<ErrorModel>(url, CancellationToken.None).ConfigureAwait(false);
        }

        #endregion
    }
}
