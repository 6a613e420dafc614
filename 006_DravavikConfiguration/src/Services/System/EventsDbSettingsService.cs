/*
 * Calls the web API to test and change the events database connection and to read its current
 * details. The two check methods post a connection model and return the bool the endpoint yields.
 * The two change methods post the same model types, read an ErrorModel back and pass default and
 * true as extra client arguments.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Services.SystemSettings;

public class EventsDbSettingsService : IEventsDbSettingsService
{
    private readonly IWebApiClient _webApiClient;

    public EventsDbSettingsService(
        IWebApiClient webApiClient)
    {
        _webApiClient = webApiClient;
    }

    /// <summary>
    /// Posts the EventDbCheckConnectionModel. CheckDatabaseRemoteConnection sends the remote model
    /// type to its own path instead.
    /// </summary>
    public async Task<bool> CheckExistingDbConnection(EventDbCheckConnectionModel model)
    {
        string apiPath = PathConstants.CheckExistingDbConnection;
        return await _webApiClient.PostAsync<bool, EventDbCheckConnectionModel>(apiPath,model);
    }

    public async Task<ErrorModel> ChangeDbUserCredentials(EventDbCheckConnectionModel model)
    {
        string apiPath = PathConstants.ChnageDbUserCredentials;
        // Like ChangeDatabase, this reads an ErrorModel rather than a bool, so the caller gets
        // error details back instead of a flag.
        return await _webApiClient.PostAsync<ErrorModel, EventDbCheckConnectionModel>(apiPath, model,default,true);
    }
    public async Task<bool> CheckDatabaseRemoteConnection(EventDbCheckRemoteConnectionModel model)
    {
        string apiPath = PathConstants.CheckDatabaseRemoteConnection;
        return await _webApiClient.PostAsync<bool, EventDbCheckRemoteConnectionModel>(apiPath, model);
    }
    public async Task<ErrorModel> ChangeDatabase(EventDbCheckRemoteConnectionModel model)
    {
        string apiPath = PathConstants.ChnageDatabase;
        return await _webApiClient.PostAsync<ErrorModel, EventDbCheckRemoteConnectionModel>(apiPath, model,default,true);
    }

    /// <summary>
    /// A plain GET whose response is deserialized into EventsDbSettingsModel.
    /// </summary>
    public async Task<EventsDbSettingsModel> GetEventDetails()
    {
        string apiPath = PathConstants.GetEventDatabaseDetails;
        return await _webApiClient.GetAsync<EventsDbSettingsModel>(apiPath);
    }

}
