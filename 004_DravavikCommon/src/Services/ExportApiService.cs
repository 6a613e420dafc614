/*
 * Wraps the server's export-media endpoints for listing, fetching, aborting, deleting and
 * downloading export results, and relays export-media notifications to subscribers. The
 * constructor keeps the latest server features and the user's snapshot folder from injected
 * streams, then subscribes to export-media events. The features choose which export endpoint
 * GetExportResult posts to, and the folder is where FileDownloadResult saves files. Incoming
 * events pass through NotificationReceived, which forwards only selected state and operation pairs
 * to DownloadResultNotification. Init pushes a synthetic New event into the same stream.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Export;
using Dravavik.Common.Models.Notifications;

namespace Dravavik.Common.Services;

public class ExportApiService : IExportApiService
{
    private readonly INotificationService _notificationService;

    private readonly IWebApiClient _webApiClient;
    /// <summary>
    /// Subject behind DownloadResultNotification; it is fed both by filtered server notifications
    /// and by Init.
    /// </summary>
    private readonly Subject<SystemEvent> _downloadResultNotification = new();
    private string _saveTo;
    private ServerFeatures _serverFeatures;

    public ExportApiService(IWebApiClient webApiClient, IUserSettingsService userSettingsService,
        INotificationService notificationService, IAppVersionHandler appVersionHandler)
    {
        _webApiClient = webApiClient;
        _notificationService = notificationService;

        appVersionHandler.SupportedFeaturesStream.Subscribe(v => { _serverFeatures = v; });
        userSettingsService.UserSettingsStream.Subscribe(v =>
        {
            // Null settings emissions are ignored, so _saveTo keeps its last known folder.
            if (v != null) _saveTo = v.LocalSettings.SaveSnapshotTo;
        });
        RegisterNotifications();
    }

    public IObservable<SystemEvent> DownloadResultNotification => _downloadResultNotification.AsObservable();

    public async Task AbortDownloadResult(Guid? id)
    {
        // A null id interpolates as an empty string, which leaves an empty path segment.
        var path = $"{Template.ExportMedia}/{id}/abort";
        await _webApiClient.PostAsync<bool>(path, CancellationToken.None).ConfigureAwait(false);
    }

    public async Task DeleteDownloadResult(Guid? id)
    {
        var path = $"{Template.ExportMedia}/{id}";
        await _webApiClient.DeleteAsync(path, CancellationToken.None).ConfigureAwait(false);
    }

    public async Task<IObservable<double>> FileDownloadResult(Guid id, CancellationToken token)
    {
        var path = $"{Template.ExportMedia}/{id}/file";
        // The file is written under the snapshot folder taken from user settings, and the returned
        // stream reports progress values.
        return await _webApiClient.GetWebDownloadAsync(_saveTo, path, token).ConfigureAwait(false);
    }

    public async Task<List<DownloadResult>> GetAllDownloadResult()
    {
        var path = Template.ExportMedia;
        return await _webApiClient.GetAsync<List<DownloadResult>>(path, CancellationToken.None).ConfigureAwait(false);
    }

    public async Task<DownloadResult> GetDownloadResult(Guid id)
    {
        var path = $"{Template.ExportMedia}/{id}";
        return await _webApiClient.GetAsync<DownloadResult>(path, CancellationToken.None).ConfigureAwait(false);
    }

    public async Task<ExportResult> GetExportResult(Export export)
    {
        // Until the features stream has emitted, _serverFeatures is null and the pattern fails, so
        // the regular export endpoint is used.
        var path = _serverFeatures is { StandAlonePlayerExport: true }
            ? Template.StandAloneExportMedia
            : Template.ExportMedia;
            
        return await _webApiClient.PostAsync<ExportResult, Export>(path, export, CancellationToken.None, true)
            .ConfigureAwait(false);
    }

    public void Init()
    {
        // Lets subscribers treat startup like a newly created result and refresh.
        _downloadResultNotification.OnNext(new SystemEvent
        {
            Operation = EventOperation.New
        });
    }

    private void NotificationReceived(SystemEvent @event)
    {
        // For example, an On event with Deleted is forwarded, while On with New is dropped.
        // KnownDevice or Off events pass only for Edit or New, and any other state is ignored.
        switch (@event.EventState)
        {
            case EventState.On:
                if (@event.Operation == EventOperation.Deleted) _downloadResultNotification.OnNext(@event);
                break;
            case EventState.KnownDevice:
            case EventState.Off:
                switch (@event.Operation)
                {
                    case EventOperation.Edit:
                    case EventOperation.New:
                        _downloadResultNotification.OnNext(@event);
                        break;
                }

                break;
        }
    }

    private void RegisterNotifications()
    {
        _notificationService.Subscribe(EventType.ExportMedia, true).Subscribe(NotificationReceived);
    }
}
