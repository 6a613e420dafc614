using System.Collections.Generic;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Configuration;

namespace Dravavik.Mini.Services
{
    /// <summary>
    /// Configuration stub: every read completes at once with null and every update reports failure,
    /// so no device setting is ever read or written.
    /// </summary>
    public class MiniConfigService : IConfigService
    {
        public void ClearResources()
        {
        }

        public Task<PictureSettingModel> GetPictureSetting(string resourceId)
        {
            // Task.FromResult hands back an already completed task, so awaiting callers continue
            // synchronously and must treat the null result as "no setting available".
            return Task.FromResult<PictureSettingModel>(null);
        }

        public Task<PictureSettingOptionsModel> GetPictureSettingOptions(string resourceId)
        {
            return Task.FromResult<PictureSettingOptionsModel>(null);
        }

        public Task<RecordingSetting> GetRecordingSetting(string resourceId)
        {
            return Task.FromResult<RecordingSetting>(null);
        }

        public Task<RotationModel> GetRotation(string resourceId)
        {
            return Task.FromResult<RotationModel>(null);
        }

        public Task<RotationOptionsModel> GetRotationOptions(string resourceId)
        {
            return Task.FromResult<RotationOptionsModel>(null);
        }
        /// <summary>
        /// Returning false instead of throwing lets callers follow their normal failure path when a
        /// save is attempted.
        /// </summary>
        public Task<bool> UpdatePictureSetting(string resourceId, PictureSettingModel pictureSetting)
        {
            return Task.FromResult(false);
        }

        public Task<bool> UpdateRotation(string resourceId, RotationModel rotation)
        {
            return Task.FromResult(false);
        }

        public Task<bool> UpdateVideosCopySettings(ApplyToRequestModel requestModel)
        {
            return Task.FromResult(false);
        }

        public Task<bool> UpdateNumericId(List<NumericIdModel> requestModel)
        {
            return Task.FromResult(false);
        }
    }
}
