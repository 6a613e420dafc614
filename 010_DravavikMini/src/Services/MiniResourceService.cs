using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Services;

namespace Dravavik.Mini.Services
{
    /// <summary>
    /// The player's resource service: its resources are the local media files that the resource
    /// tree adds (MiniResourceHelper keeps each file's path in the resource's Description), and the
    /// live stream of such a resource is the file itself.
    /// </summary>
    public class MiniResourceService : ResourceService, IResourceService
    {
        public MiniResourceService(IWebApiClient webApiClient, IAuthService authService,
            IUserSettingsService userSettingsService, ILoggerFactory loggerFactory, IAuthZService authZService)
            : base(webApiClient, authService, userSettingsService, loggerFactory, authZService)
        {
        }

        List<StreamingInfoModel> IResourceService.GetLiveStreamingInfo(Guid sourceId)
        {
            var fileUri = GetFileUri(sourceId);
            return fileUri == null
                ? GetLiveStreamingInfo(sourceId)
                : new List<StreamingInfoModel> { new StreamingInfoModel { Id = sourceId, DEVICE_URI = fileUri, NVR_URI = fileUri } };
        }

        AudioStreamingInfoModel IResourceService.GetAudioStreamInfo(Guid id)
        {
            var fileUri = GetFileUri(id);
            return fileUri == null
                ? GetAudioStreamInfo(id)
                : new AudioStreamingInfoModel { Id = id, DEVICE_URI = fileUri, NVR_URI = fileUri };
        }

        /// <summary>
        /// The file URI of a local media resource, or null for any other resource.
        /// </summary>
        public string GetFileUri(Guid resourceId)
        {
            var path = ResourceStreamModels.FirstOrDefault(v => v.Id == resourceId)?.Description;
            return !string.IsNullOrWhiteSpace(path) && File.Exists(path) ? new Uri(path).AbsoluteUri : null;
        }
    }
}
