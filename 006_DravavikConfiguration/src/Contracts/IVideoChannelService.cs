using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Configuration;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Contracts
{
    /// <summary>
    /// This interface contains methods to configure the Video channel
    /// </summary>
    public interface IVideoChannelService
    {
        /// <summary>
        /// Method to get the stream optins
        /// </summary>
        /// <param name="streamId"></param>
        /// <returns></returns>
        Task<StreamingOptions> GetStreamingOptions(Guid streamId);

        /// <summary>
        /// Method to get the streaming protocol
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        Task<StreamComProtocol> GetStreamingProtocol(Guid Id);

        /// <summary>
        /// Method to get the compatible streaming options
        /// </summary>
        /// <param name="resourceId"></param>
        /// <returns></returns>
        Task<List<CompatibleStreamingOption>> GetCompatibleStreamingOptions(Guid resourceId);

        /// <summary>
        /// Method to update the streaming setting
        /// </summary>
        /// <param name="optionSetting"></param>
        /// <param name="resourceId"></param>
        /// <returns></returns>
        Task<string> UpdateStreamingSetting(OptionSettingsUpdateModel optionSetting, Guid resourceId);

        /// <summary>
        /// method to get the video stream
        /// </summary>
        /// <param name="streamId"></param>
        /// <returns></returns>
        Task<VideoStream> GetVideoStreamById(string streamId);

        /// <summary>
        /// method to get the video resource stream 
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        Task<List<VideoStream>> GetVideoResourceStreams(Guid Id);

        /// <summary>
        /// Method to update and get the video stream
        /// </summary>
        /// <param name="optionSetting"></param>
        /// <param name="resourceId"></param>
        /// <returns></returns>
        Task<VideoStream> UpdateAndGetVideoStream(OptionSettingsUpdateModel optionSetting, Guid resourceId);

        /// <summary>
        /// method to configure delete the video stream
        /// </summary>
        /// <param name="streamId"></param>
        /// <returns></returns>
        Task<bool> DeleteVideoStreamById(Guid streamId);

        /// <summary>
        /// method to configure update the video stream
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="streamId"></param>
        /// <returns></returns>
        Task<bool> UpdateVideoStream(OptionSettings stream, Guid streamId);

        /// <summary>
        /// method to configure update the streaming protocol
        /// </summary>
        /// <param name="streamComProtocol"></param>
        /// <param name="Id"></param>
        /// <returns></returns>
        Task<bool> UpdateStreamingProtocol(StreamComProtocol streamComProtocol, Guid Id);

        /// <summary>
        /// method to get the network streaming protocol
        /// </summary>
        /// <returns></returns>
        Task<SystemDefaultSettings> GetNetworkStreamingProtocol();

        /// <summary>
        /// method to configure update the network streaming protocol
        /// </summary>
        /// <param name="systemDefaultSettings"></param>
        /// <returns></returns>
        Task<bool> UpdateNetworkStreamingProtocol(SystemDefaultSettings systemDefaultSettings);

        /// <summary>
        /// method to configure to get the video streams
        /// </summary>
        /// <param name="resourceId"></param>
        /// <returns></returns>
        List<VideoStream> GetVideoStreams(Guid resourceId);

        /// <summary>
        /// method to configure to update the video recording setting
        /// </summary>
        /// <param name="recordingSetting"></param>
        /// <param name="resourceId"></param>
        /// <returns></returns>
        Task<bool> UpdateVideoRecordingSetting(RecordingSetting recordingSetting, Guid resourceId);

        /// <summary>
        /// method to configure to stop the video stream move 
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task StopVideoStreamMove(Guid id);

        /// <summary>
        /// method to configure to get the presets 
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        Task<List<PresetDetails>> GetPresets(Guid Id);

        /// <summary>
        /// method to configure to get the details of the preset
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        Task<List<PTZPresetTourDetails>> GetPresetTourDetails(Guid Id);

        /// <summary>
        /// method to configure to edit the preset
        /// </summary>
        /// <param name="presetToken"></param>
        /// <param name="Id"></param>
        /// <returns></returns>
        Task<bool> EditPtzPreset(string presetToken, Guid Id);

        /// <summary>
        /// method to configure to save the ptz preset 
        /// </summary>
        /// <param name="presetDetails"></param>
        /// <param name="Id"></param>
        /// <returns></returns>
        Task<bool> SavePtzPreset(PresetDetails presetDetails, Guid Id);

        /// <summary>
        /// method to configure to add the ptz preset 
        /// </summary>
        /// <param name="presetName"></param>
        /// <param name="Id"></param>
        /// <returns></returns>
        Task<PresetDetails> AddPtzPreset(string presetName, Guid Id);

        /// <summary>
        /// method to configure to delete the ptz preset 
        /// </summary>
        /// <param name="presetToken"></param>
        /// <param name="Id"></param>
        /// <returns></returns>
        Task<bool> DeletePtzPreset(string presetToken, Guid Id);

        /// <summary>
        /// method to configure to go to the ptz preset 
        /// </summary>
        /// <param name="presetToken"></param>
        /// <param name="Id"></param>
        /// <returns></returns>
        Task<bool> GoToPtzPreset(string presetToken, Guid Id);

        /// <summary>
        /// method to configure to to play pause the ptz preset 
        /// </summary>
        /// <param name="tourToken"></param>
        /// <param name="OperationType"></param>
        /// <param name="Id"></param>
        /// <returns></returns>
        Task<bool> PTZTourPlayPausePreset(string tourToken, string OperationType, Guid Id);

        /// <summary>
        /// method to configure to to delete the ptz preset 
        /// </summary>
        /// <param name="tourToken"></param>
        /// <param name="Id"></param>
        /// <returns></returns>

        Task<bool> DeletePtzTourPreset(string tourToken, Guid Id);

        /// <summary>
        /// method to configure to add the ptz tour
        /// </summary>
        /// <param name="tourName"></param>
        /// <param name="Id"></param>
        /// <returns></returns>
        Task<string> AddPtzTour(string tourName, Guid Id);

        /// <summary>
        /// method to configure to set the video stream move
        /// </summary>
        /// <param name="id"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="zoom"></param>
        /// <returns></returns>
        Task SetVideoStreamMove(Guid id, float x, float y, float zoom);

        /// <summary>
        /// method to configure to to get the detail of the resource by its different id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<ResourceModel> GetResourceById(Guid id);

        /// <summary>
        /// method to configure to to update the ptz tour
        /// </summary>
        /// <param name="tours"></param>
        /// <param name="Id"></param>
        /// <returns></returns>
        Task<bool> UpdatePtzTour(PTZPresetTourDetails tours, Guid Id);

        /// <summary>
        /// method to configure to to get the preset
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        Task<MaxPreset> GetMaxPreset(Guid Id);

        /// <summary>
        /// Reads the channel properties of one video resource; UpdateVideoChannelProperties sends
        /// the same model back.
        /// </summary>
        Task<VideoResourceModel> GetVideoChannelProperties(Guid resourceId);
        /// <summary>
        /// The resource is identified inside the model, so no separate id is passed here.
        /// </summary>
        Task<bool> UpdateVideoChannelProperties(VideoResourceModel videoResourceModel);

        /// <summary>
        /// method to get picture setting options
        /// </summary>
        /// <param name="resourceId"></param>
        /// <returns></returns>
        Task<PictureSettingOptionsModel?> GetPictureSettingOptions(string resourceId);

        /// <summary>
        /// method to get picture setting
        /// </summary>
        /// <param name="resourceId"></param>
        /// <returns></returns>
        Task<PictureSettingModel?> GetPictureSetting(string resourceId);

        /// <summary>
        /// method to update picture setting
        /// </summary>
        /// <param name="pictureSetting"></param>
        /// <returns></returns>
        Task<bool> UpdatePictureSetting(string resourceId, PictureSettingModel? pictureSetting);

        /// <summary>
        /// method to get rotation options
        /// </summary>
        /// <param name="resourceId"></param>
        /// <returns></returns>
        Task<RotationOptionsModel?> GetRotationOptions(string resourceId);

        /// <summary>
        /// method to get rotation
        /// </summary>
        /// <param name="resourceId"></param>
        /// <returns></returns>
        Task<RotationModel?> GetRotation(string resourceId);

        /// <summary>
        /// method to update rotation
        /// </summary>
        /// <param name="rotation"></param>
        /// <returns></returns>
        Task<bool> UpdateRotation(string resourceId, RotationModel? rotation);

        /// <summary>
        /// method to get the dewarp payload
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="viewType"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        Task<Dravavik.Common.Models.Resources.ViewConfig[]> GetDewarpPayload(string sessionId, ViewType viewType, int timeout = int.MaxValue);

        /// <summary>
        /// method to get the export media destination path
        /// </summary>
        /// <returns></returns>
        Task<string> GetExportMediaDestinationPath();

        /// <summary>
        /// method to configure to add the vax server data 
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        Task<AddResponseModel?> AddVaxData(VaxUpdateModels model);

        /// <summary>
        /// method to configure to to update the vax server detail
        /// </summary>
        /// <param name="model"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<bool> UpdateVaxData(VaxUpdateModel model, Guid id);

        /// <summary>
        /// method to configure to to fetch the vax server details
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<List<VaxModel>> GetVaxModelData(Guid? id);

        /// <summary>
        /// method to configure to to delete the vax server
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<bool> DeleteVaxModelData(Guid id);

        /// <summary>
        /// method to configure to to update the export media destination path
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        Task<bool> UpdateExportMediaDestinationPath(ExportDrivePathUpdate model);

        /// <summary>
        /// method to configure to to update the event server data
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        Task<AddResponseModel?> UpdateEventServerData(VaxUpdateModels model);

        /// <summary>
        /// method to configure to to fetch the event server data
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<List<VaxModel>> GetEventServerData(Guid? id);

        /// <summary>
        /// method to configure to to delete the event server
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<bool> DeleteEventServerModelData(Guid id);

        /// <summary>
        /// method to configure to to update the email server data
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        Task<ErrorModel?> UpdateEmailServerData(EmailServerSettingUpdateModel model);

        /// <summary>
        /// methdod to configure to to delete email server data
        /// </summary>
        /// <returns></returns>
        Task<bool> DeleteEmailServerModelData();

        /// <summary>
        /// method to configure to to sent the test mail
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        Task<ResponseModel<ResponseStatus, ErrorModel>> SendTestMail(TestEMailModel? model);

        /// <summary>
        /// method to configure to to get the email server setting
        /// </summary>
        /// <returns></returns>
        Task<EmailServerSettingUpdateModel?> GetEmailServerSetting();

        /// <summary>
        /// method to configure to to get the email server setting list
        /// </summary>
        /// <returns></returns>
        Task<List<EmailServerSettingUpdateModel>?> GetEmailServerSettingList();

        /// <summary>
        /// method to configure to update the vas server data
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        Task<bool> UpdateVasServerData(VasServerSettingUpdateModel model);

        /// <summary>
        /// method to configure to to delete the vas server data
        /// </summary>
        /// <returns></returns>
        Task<bool> DeleteVasServerModelData();

        /// <summary>
        /// method to configure to to get the vas servers setting
        /// </summary>
        /// <returns></returns>
        Task<List<VideoAIServerInfo>?> GetVasServerSettings();

        /// <summary>
        /// method to configure to sync the vas server
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<ErrorModel?> VasServerSync(Guid id);
    }
}
