/*
 * Coordinates the NVR restore and NVR replace forms and feeds both with a live list of NVR status
 * view models. Each emission of the resource service's NVR stream rebuilds the dictionary and one
 * event subscription per NVR. Connection events update an NVR's Status and are pushed into a
 * subject that, once throttled, reloads both forms while IsLoaded is true. LoadModel asks the
 * resource service to load NVRs, stores the backups and then sets IsNvrReplaceSelected, whose
 * setter loads the active form and resets the other form's change status.
 */
#region using
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using SystemEvent = Dravavik.Common.Models.Notifications.SystemEvent;
#endregion

// ReSharper disable once CheckNamespace
namespace Dravavik.Configuration.ViewModels.Maintenance.Restore;

public class RestoreNvrsVm : ChangeNotifier
{
    /// <summary>
    /// Keyed by NVR Id; the stream handler creates these view models and disposes them on every
    /// rebuild.
    /// </summary>
    private readonly Dictionary<Guid, NvrWithStatusVM> _nvrList = new();
    private readonly IResourceService _resourceService;
    private readonly IDisposable _disposable;
    private readonly IDisposable _statusReloadSubscription;
    /// <summary>
    /// Holds the per-NVR event subscriptions from the latest stream emission; after each dispose it
    /// is replaced with a new instance rather than reused.
    /// </summary>
    private CompositeDisposable _compositeDisposables = new();
    private readonly Subject<SystemEvent> _subject = new();
    private List<BackupInfo> _backupsInfoList;
    private bool _isNvrReplaceSelected;
    private NvrSettingRestoreVm _nvrSettingRestoreVm;
    private NvrSettingReplaceVm _nvrSettingReplaceVm;

    public RestoreNvrsVm(IBackupService backupService, IResourceService resourceService, IFileService fileService, IResourceNotificationService resourceNotificationService)
    {
        _resourceService = resourceService;

        NvrSettingRestoreVm = new NvrSettingRestoreVm(backupService, fileService);
        NvrSettingReplaceVm = new NvrSettingReplaceVm(backupService, fileService);

        RegisterProp();
        _disposable = _resourceService
            .NvrStream
            .Subscribe((List<Nvr> n) =>
            {
                // Each emission replaces the previous state completely: old event subscriptions
                // and status view models are disposed before the new list is read, and a null list
                // leaves everything empty.
                _compositeDisposables?.Dispose();
                _compositeDisposables = new CompositeDisposable();
                _nvrList.ForEach(v => v.Value.Dispose());
                _nvrList.Clear();
                if (n == null)
                {
                    return;
                }

                foreach (var nvr in n)
                {
                    // If the list repeats an Id, the later entry replaces the earlier one in the
                    // dictionary, while both event subscriptions remain in the composite.
                    if (_nvrList.ContainsKey(nvr.Id))
                    {
                        _nvrList[nvr.Id] = new NvrWithStatusVM(nvr);
                    }
                    else
                    {
                        _nvrList.Add(nvr.Id, new NvrWithStatusVM(nvr));
                    }

                    // nvr is captured per iteration, so each subscription reports events under its
                    // own NVR's Id.
                    _compositeDisposables.Add(resourceNotificationService.SubscribeResourceEvents(nvr.Id)
                        .Where(t => t.SourceType == SourceType.NVR)
                        .Subscribe((SystemEvent ev) =>
                        {
                            DeviceEventReceived(ev, nvr.Id);

                        }));
                }
            });
        // Events that arrive while IsLoaded is false are dropped, not queued. Throttle waits for
        // 800 ms without a new event and then passes only the last one, so a burst of status
        // changes causes a single reload of both forms. Exceptions from either reload are
        // swallowed.
        _statusReloadSubscription = _subject
            .Where(_ => IsLoaded)
            .Throttle(TimeSpan.FromMilliseconds(800))
            .Subscribe(async _ =>
            {
                try
                {
                    var nvrList = _nvrList.Values.ToList();
                    await _nvrSettingRestoreVm.LoadModel(nvrList, _backupsInfoList);
                    await _nvrSettingReplaceVm.LoadModel(nvrList, _backupsInfoList);
                }
                catch (Exception)
                {
                }
            });
    }

    private void DeviceEventReceived(SystemEvent nvrEvent, Guid nvrId)
    {
        // Only the first ExtraData entry is considered as a possible error code.
        KeyValue errorCode = null;
        if (nvrEvent?.ExtraData != null && nvrEvent.ExtraData.Length > 0)
        {
            errorCode = nvrEvent.ExtraData[0];
        }

        var status = string.Empty;
        // Status is set only for Connection events: Start clears it, Stop yields "Stop", and Error
        // yields the localized string for the entry's value when its key is "ErrorCode", otherwise
        // empty. Any other event type also leaves the status empty.
        if (nvrEvent is
            {
                EventType: EventType.Connection
            })
        {
            switch (nvrEvent.EventState)
            {
                case EventState.Start: status = string.Empty; break;
                case EventState.Stop: status = nvrEvent.EventState.ToString(); break;
                case EventState.Error:
                    {
                        if (errorCode == null)
                        {
                            status = string.Empty; break;
                        }

                        if (errorCode.Key == "ErrorCode")
                        {
                            status = _localeService.GetLocaleString(errorCode.Value);
                            break;
                        }

                        break;
                    }
            }
        }

        // Events for an Id that is not in the dictionary are ignored and trigger no reload.
        if (!_nvrList.TryGetValue(nvrId, out var currentNvr))
        {
            return;
        }

        currentNvr.Status = status;
        // Feeds the throttled reload subscription created in the constructor.
        _subject.OnNext(nvrEvent);

    }
    public override void Dispose()
    {
        _disposable?.Dispose();
        _statusReloadSubscription?.Dispose();
        _compositeDisposables?.Dispose();
        base.Dispose();
    }

    /// <summary>
    /// Unlike Dispose, this drops only the per-NVR event subscriptions; the NVR stream subscription
    /// stays, so the next stream emission creates them again.
    /// </summary>
    public void Cleanup()
    {
        _compositeDisposables?.Dispose();
        ClearRegistries();
        ResetChangeStatus();
    }

    public RestoreAppServerPayload GetModelRestore()
    {
        return NvrSettingRestoreVm.GetModel();
    }

    public ReplaceNvrPayload GetModelReplace()
    {
        return NvrSettingReplaceVm.GetModel();
    }

    public async Task LoadModel(List<BackupInfo> backupInfos, bool selectReplaceOption = false)
    {
        await _resourceService.LoadNvrs();
        // The backups must be stored before IsNvrReplaceSelected is set, because its setter passes
        // _backupsInfoList to the form it loads.
        _backupsInfoList = backupInfos;
        IsNvrReplaceSelected = selectReplaceOption;
    }

    private void RegisterProp()
    {
        RegisterObject(NvrSettingRestoreVm);
        RegisterObject(NvrSettingReplaceVm);
    }

    public bool IsNvrReplaceSelected
    {
        get => _isNvrReplaceSelected;
        set
        {
            // The load runs on every assignment, even when the value is unchanged; the inactive
            // form only has its change status reset.
            SetProperty(ref _isNvrReplaceSelected, value);
            var nvrList = _nvrList.Values.ToList();
            if (_isNvrReplaceSelected)
            {
                NvrSettingRestoreVm.ResetChangeStatus();
                NvrSettingReplaceVm.LoadModel(nvrList, _backupsInfoList);
                return;
            }

            NvrSettingReplaceVm.ResetChangeStatus();
            NvrSettingRestoreVm.LoadModel(nvrList, _backupsInfoList);
        }
    }

    public NvrSettingRestoreVm NvrSettingRestoreVm
    {
        get => _nvrSettingRestoreVm;
        set => SetProperty(ref _nvrSettingRestoreVm, value);
    }

    public NvrSettingReplaceVm NvrSettingReplaceVm
    {
        get => _nvrSettingReplaceVm;
        set => SetProperty(ref _nvrSettingReplaceVm, value);
    }

    public bool IsLoaded { get; set; }
}
