/*
 * Gives client-side access to archive configuration, archive reports and archive job actions, each
 * a path under PathConstants that is sent through the shared IWebApiClient. It also relays live
 * job status. The constructor subscribes an internal Subject to the notification service's
 * ArchiveJobStatusStream, and ArchiveJobStatusStream exposes that subject again, so consumers get
 * pushed ArchiveJob updates without referencing the notification service.
 */
using System.Reactive.Subjects;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Common;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.Models.Archive;

namespace Dravavik.Configuration.Services.SystemSettings;

internal class AutoArchiveService : IAutoArchiveService
{
    #region private members
    private readonly IWebApiClient _webApiClient;
    /// <summary>
    /// Acts as both observer and observable. A Subject does not replay, so a subscriber sees only
    /// the updates pushed after it subscribes.
    /// </summary>
    Subject<ArchiveJob> _archiveJobSubject = new Subject<ArchiveJob>();
    #endregion

    public AutoArchiveService(IWebApiClient webApiClient, IResourceNotificationService resourceNotificationService)
    {
        _webApiClient = webApiClient;
        resourceNotificationService.ArchiveJobStatusStream
            .Subscribe(_archiveJobSubject);
    }

    public async Task<bool> Delete(Guid id)
    {
        var apiPath = $"{PathConstants.Archive}/{id}";
        return await _webApiClient.DeleteAsync(apiPath);
    }
    public async Task<List<ArchiveModel>> GetArchiveModels()
    {
        var apiPath = PathConstants.Archive;
        return await _webApiClient.GetAsync<List<ArchiveModel>>(apiPath).ConfigureAwait(false);

    }
    public async Task<ResponseModel<ResponseStatus, ErrorModel>> UpdateArchiveModels(ArchiveUpdateModel model, Guid id)
    {
        var apiPath = $"{PathConstants.Archive}/{id}";
        return await _webApiClient.PutAsyncWithErrorResponse<ResponseStatus, ErrorModel, ArchiveUpdateModel>(apiPath, model);
    }

    public async Task<AddResponseModel> AddArchiveModels(ArchiveAddModel model)
    {
        string apiPath = $"{PathConstants.Archive}";
        return await _webApiClient.PostAsync<AddResponseModel, ArchiveAddModel>(apiPath, model);
    }

    public async Task<bool> AddArchiveBultUpdate(List<Guid> ids, bool isEnabled)
    {
        // A bool interpolates as "True" or "False", so enabling gives
        // "...bulk-state?enabled=True". The Guid list is the PATCH body.
        string apiPath = $"{PathConstants.Archive}/bulk-state?enabled={isEnabled}";
        return await _webApiClient.PatchAsync<List<Guid>>(apiPath, ids);

    }

    public async Task<List<ArchiveReportModel>> ArchiveReportData(Guid id)
    {
        string apiPath = $"{PathConstants.ArchiveReport}";
        // The report endpoint takes an array of ids by POST, so the single id is wrapped in a
        // one-element array. GetArchiveReportData reads from the same path with GET instead.
        return await _webApiClient.PostAsync<List<ArchiveReportModel>,Guid[]>(apiPath, [id]);
    }
    public async Task<List<ArchiveReportModel>> GetArchiveReportData()
    {
        string apiPath = $"{PathConstants.ArchiveReport}";
        return await _webApiClient.GetAsync<List<ArchiveReportModel>>(apiPath);
    }

    public async Task<bool> RunArchiveJob(Guid id, JobActionType actionType)
    {
        // This anonymous object is serialized as the request body, so its property names taskId
        // and action are the field names the request carries.
        var payload = new
        {
            taskId= id,
            action = actionType
        };
      string apiPath = $"{PathConstants.ArchiveTasksAction}";
      return await _webApiClient.PostAsync(apiPath, payload);
    }

    /// <summary>
    /// Typed as IObservable so that callers can subscribe but cannot push values into the subject.
    /// </summary>
    public IObservable<ArchiveJob> ArchiveJobStatusStream 
        => _archiveJobSubject;
}
