/*
 * Sends door pulse, resume and override commands, action plans and related-resource queries to the
 * application server's access-controller endpoints. ExecuteVAXActionPlanAsync and ValidateRequest
 * share _pendingRequests: running a plan records its id, and a status event carrying that id is
 * accepted once, when ValidateRequest removes it. An id this client never sent, or one already
 * accepted, is rejected.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.VAX;

namespace Dravavik.Bootstrapper.Services
{
    /// <summary>
    /// Door commands and action plans of the VAX access-control partner, sent through the
    /// application server. ValidateRequest accepts a VAX status event once for each action plan that
    /// this client ran, so only its own runs raise a toast.
    /// </summary>
    public class VaxService : IVaxService
    {
        private const string AccessControllerUrl = "/AppServer/api/v1/access-controller";
        private readonly IWebApiClient _webApiClient;
        private readonly IGenericService _genericService;
        /// <summary>
        /// Used as a set of request ids; the byte values carry nothing.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, byte> _pendingRequests = new ConcurrentDictionary<Guid, byte>();

        public VaxService(IWebApiClient webApiClient, IGenericService genericService)
        {
            _webApiClient = webApiClient;
            _genericService = genericService;
        }

        public string GetImageUrl(string userProfileImagePath) => _genericService.GetImageUrl(userProfileImagePath);

        public Task PostVaxPulseDoorEvent(string deviceId, VaxDoorRequest data) =>
            _webApiClient.PostAsync($"{AccessControllerUrl}/{deviceId}/doors/pulse", data, CancellationToken.None);

        public Task PostVaxResumeDoorEvent(string deviceId, VaxDoorRequest data) =>
            _webApiClient.PostAsync($"{AccessControllerUrl}/{deviceId}/doors/resume", data, CancellationToken.None);

        public Task PostVaxOverideDoorEvent(string deviceId, VaxDoorTimeZoneRequest data) =>
            _webApiClient.PostAsync($"{AccessControllerUrl}/{deviceId}/doors/override", data, CancellationToken.None);

        public async Task ExecuteVAXActionPlanAsync(string deviceId, Guid id, VAXActionPlanModel data)
        {
            // The id is recorded before the POST, so a status event that arrives before the call
            // returns still matches it.
            _pendingRequests[id] = 0;
            var url = $"{AccessControllerUrl}/resource/{id}/execute-action-plan/{deviceId}";
            if (!await _webApiClient.PostAsync(url, data, CancellationToken.None).ConfigureAwait(false))
            {
                // A POST that returns false drops the id, since no event for it should be
                // accepted.
                _pendingRequests.TryRemove(id, out _);
            }
        }

        public Task<string[]> GetVaxRelatedResources(string resourceId) =>
            _webApiClient.GetAsync<string[]>($"{AccessControllerUrl}/resource/{resourceId}/related-resources", CancellationToken.None);

        /// <summary>
        /// Removing the id on a match makes each id valid once; a repeated event with the same id
        /// returns false.
        /// </summary>
        public bool ValidateRequest(Guid requestId) => _pendingRequests.TryRemove(requestId, out _);
    }
}
