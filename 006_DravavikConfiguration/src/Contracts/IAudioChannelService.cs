/*
 * Declares per-resource audio channel operations: loading setting resources, reading streams,
 * protocol, streaming options and recording settings, and updating each of them, including copying
 * settings to others. The protocol, options and recording-setting getters return nullable results,
 * so callers must handle null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Contracts
{
    public interface IAudioChannelService
    {
        Task LoadSettingResources(Guid resourceId);
        /// <summary>
        /// This is the only member that does not return a Task; it gives the list back directly.
        /// </summary>
        List<AudioStream> GetAudioStreams(Guid resourceId);
        Task<StreamComProtocol?> GetStreamingProtocol(Guid Id);
        Task<AudioStreamingOptions?> GetStreamingOptions(Guid StreamId);
        /// <summary>
        /// Recording settings are read with a string resource id here, but UpdateRecordingSetting
        /// takes a Guid.
        /// </summary>
        Task<RecordingSetting?> GetRecordingSettings(string resourceId);
        Task<bool> UpdateChannelProperties(UpdateAudioPropParam resourceParam);
        Task<bool> UpdateAudioStream(ASOptionSettings stream, Guid streamId);
        Task<bool> UpdateRecordingSetting(RecordingSetting recordingSetting, Guid resourceId);
        Task<bool> UpdateStreamingProtocol(StreamComProtocol streamComProtocol, Guid Id);
        Task<bool> UpdateAudiosCopySettings(ApplyToRequestModel requestModel);
        Task<bool> UpdateSpeakerChannelProperties(UpdateAudioPropParam resourceParam);
    }
}
