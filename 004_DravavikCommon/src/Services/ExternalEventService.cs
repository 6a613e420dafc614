/*
 * Sends create, update and delete requests for external event listeners to the server's
 * external-events API through the shared web client. Create and update return the deserialized
 * error model, and delete returns the client's boolean result.
 */
using System;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Partners;
using CT = System.Threading.CancellationToken;

namespace Dravavik.Common.Services;

public class ExternalEventService : IExternalEventService
{
    private readonly IWebApiClient _webApiClient;

    public ExternalEventService(IWebApiClient webApiClient)
    {
        _webApiClient = webApiClient;
    }

    public async Task<ErrorModel?> AddExternalEvent(AddExternalEventListener model)
    {
        return await _webApiClient.PostAsync<ErrorModel, AddExternalEventListener>(
            Template.ExternalEventsApi, model, CT.None, true).ConfigureAwait(false);
    }

    public async Task<ErrorModel?> UpdateExternalEvent(UpdateExternalEventListener model)
    {
        // The listener id from the model becomes the last path segment, so the model has to carry
        // the id of the listener being updated.
        var path = Template.ExternalEventsApi + "/" + model.Id;
        return await _webApiClient.PutAsync<ErrorModel, UpdateExternalEventListener>(
            path, model, CT.None, false).ConfigureAwait(false);
    }

    public async Task<bool> DeleteExternalEvent(Guid id)
    {
        var path = $"{Template.ExternalEventsApi}/{id}";
        return await _webApiClient.DeleteAsync(path, CT.None).ConfigureAwait(false);
    }
}
