/*
 * Wraps the server's audio endpoints for channels, streams, recording settings and streaming
 * protocols, and keeps an in-memory map of audio streams grouped by source id.
 * LoadSettingResources fetches a resource's streams and rebuilds that map, and GetAudioStreams
 * reads from it afterward, so a lookup only finds entries once a load has finished. Both sides
 * take the same lock on the instance, so a read never sees the map half rebuilt. The remaining
 * methods each build one route and pass the call straight to the web client, returning its result.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Services.Resources
{
    public class AudioChannelService : IAudioChannelService
    {
        #region private fields
        private readonly IWebApiClient _webApiClient;
        /// <summary>
        /// Cache of streams keyed by each stream's SourceId; GetResourceAudioStreams rebuilds it
        /// whole and GetAudioStreams only reads it.
        /// </summary>
        private readonly Dictionary<Guid, List<AudioStream>> _audioStreams = new Dictionary<Guid, List<AudioStream>>();

        #endregion

        public AudioChannelService(IWebApiClient webApiClient)
        {
            _webApiClient = webApiClient;
        }

        public List<AudioStream> GetAudioStreams(Guid resourceId)
        {
            lock (this)
            {
                // The caller's id is looked up as a SourceId key; when no entry exists TryGetValue
                // leaves streams null, so callers get null rather than an empty list.
                _ = _audioStreams.TryGetValue(resourceId, out List<AudioStream> streams);

                return streams;
            }
        }

        public async Task<RecordingSetting> GetRecordingSettings(string resourceId)
        {
            var url = $"/AppServer/api/v1/audios/{resourceId}/recording-settings";
            return await _webApiClient.GetAsync<RecordingSetting>(url).ConfigureAwait(false);
        }

        public async Task<AudioStreamingOptions> GetStreamingOptions(Guid streamId)
        {
            var url = $"/AppServer/api/v1/audio-streams/{streamId}/options";
            return await _webApiClient.GetAsync<AudioStreamingOptions>(url).ConfigureAwait(false);
        }

        public async Task<StreamComProtocol> GetStreamingProtocol(Guid id)
        {
            var url = $"/AppServer/api/v1/audios/{id}/streaming-protocol";
            return await _webApiClient.GetAsync<StreamComProtocol>(url).ConfigureAwait(false);
        }

        public async Task LoadSettingResources(Guid resourceId)
        {
            // Awaited so the cache is filled before the returned task completes, letting callers
            // use GetAudioStreams right after awaiting this.
            await GetResourceAudioStreams(resourceId);
        }

        public async Task<bool> UpdateAudiosCopySettings(ApplyToRequestModel requestModel)
        {
            var url = $"/AppServer/api/v1/audios/copy-settings";
            return await _webApiClient.PostAsync<ApplyToRequestModel>(url, requestModel).ConfigureAwait(false);
        }

        public async Task<bool> UpdateAudioStream(ASOptionSettings stream, Guid streamId)
        {
            var url = $"/AppServer/api/v1/audio-streams/{streamId}";
            return await _webApiClient.PutAsync(url, stream).ConfigureAwait(false);
        }

        public async Task<bool> UpdateChannelProperties(UpdateAudioPropParam resourceParam)
        {
            var url = $"/AppServer/api/v1/audios/{resourceParam.Id}";
            return await _webApiClient.PutAsync(url, resourceParam).ConfigureAwait(false);
        }

        public async Task<bool> UpdateRecordingSetting(RecordingSetting recordingSetting, Guid resourceId)
        {
            var url = $"/AppServer/api/v1/audios/{resourceId}/recording-settings";
            return await _webApiClient.PutAsync(url, recordingSetting).ConfigureAwait(false);
        }

        public async Task<bool> UpdateSpeakerChannelProperties(UpdateAudioPropParam resourceParam)
        {
            var url = $"/AppServer/api/v1/audios-output/{resourceParam.Id}";
            return await _webApiClient.PutAsync(url, resourceParam).ConfigureAwait(false);
        }

        public async Task<bool> UpdateStreamingProtocol(StreamComProtocol streamComProtocol, Guid id)
        {
            var url = $"/AppServer/api/v1/audios/{id}/streaming-protocol";
            return await _webApiClient.PutAsync(url, streamComProtocol).ConfigureAwait(false);
        }

        #region Private API Calls

        private async Task GetResourceAudioStreams(Guid resourceId)
        {
            var url = $"/AppServer/api/v1/resources/{resourceId}/streams";
            // Fetched outside the lock so the network wait does not block readers; only the cache
            // update below is locked.
            var apiResult = await _webApiClient.GetAsync<List<AudioStream>>(url);

            lock (this)
            {
                // A null or empty reply leaves the previous cache untouched, so an empty load
                // keeps the streams from an earlier one.
                if (apiResult != null && apiResult.Any())
                {
                    // Clearing first means the cache reflects only the latest nonempty load, not a
                    // union of every resource loaded.
                    _audioStreams.Clear();

                    apiResult.ForEach(v =>
                    {
                        // Groups by SourceId in reply order: streams A and B with source S1 and C
                        // with S2 give S1 -> [A, B] and S2 -> [C].
                        if (_audioStreams.TryGetValue(v.SourceId, out var existingStreams))
                        {
                            existingStreams.Add(v);
                        }
                        else
                        {
                            _audioStreams.Add(v.SourceId, new List<AudioStream> { v });
                        }
                    });
                }
            }
        }

        #endregion
    }
}
