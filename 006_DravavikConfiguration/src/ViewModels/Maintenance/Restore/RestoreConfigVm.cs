/*
 * Drives the Restore section of the maintenance configuration. It loads backup information into
 * two child view models, one for the application server and one for NVRs, and offers three
 * commands: restore the application server, restore an NVR, or replace an NVR. Each command first
 * shows the shared confirmation dialog, whose OK action starts an async void routine that sends
 * the model to the backup service; a null result means the request was accepted, and a non-null
 * result carries an error code and message. Accepted restores keep a progress banner open until a
 * notification arrives, tracked through the single _restoreSubscription field, while a replace
 * just waits two seconds. Each outcome ends in a message in the confirmation dialog and a reload
 * of the backup data when the section is still selected.
 */
using Prism.Commands;
using System.Windows;
using System.Windows.Input;
using Dravavik.Common.Contracts;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;
using Dravavik.Common.Models.Notifications;

namespace Dravavik.Configuration.ViewModels.Maintenance.Restore;

internal class RestoreConfigVm : ConfigSectionBaseVm
{
    private readonly IBackupService _backupService;
    private readonly IResourceNotificationService _resourceNotificationService;
    /// <summary>
    /// Reused for every confirmation and result message in this class, so each show first
    /// overwrites Content, Header and OkCommand. Its CancelCommand from the constructor hides it,
    /// and the three-argument ShowMessageAndReload replaces that with an equivalent close command.
    /// </summary>
    private readonly DialogVm _confirmationDialogVm;
    /// <summary>
    /// Holds whichever subscription is currently waiting on a restore: first the system or NVR
    /// event stream, then, for an application-server restore, the app-server status stream that
    /// replaces it. Disposed on logout and in Dispose.
    /// </summary>
    private IDisposable? _restoreSubscription;
    /// <summary>
    /// Set when the app-server status stream reports the server as down after the password-reset
    /// event; the next up report then triggers the re-login and clears it again.
    /// </summary>
    private bool _readyForLogOutLogin;
    private bool _showGlobalSpinner;
    private bool _isNvrExpanded;

    public static readonly string UpdloadBackupFileName = "restore__select_upload_backup_file";
    public static readonly string SelectBackupName = "restore__select_backup";
    public static readonly string SelectNvr = "select_nvr";

    public RestoreConfigVm(
        IBackupService backupService,
        IResourceService resourceService,
        IFileService fileService,
        IResourceNotificationService resourceNotificationService)
    {
        _backupService = backupService;
        _resourceNotificationService = resourceNotificationService;
        DisplayName = "Restore";
        IconKey = ConfigIconKeys.Restore;
        SectionCategory = SectionCategory.Maintenance;
        Order = 3;
        Init();
        RestoreAppServerVm = new RestoreAppServerVm(_backupService, fileService);
        RestoreNvrsVm = new RestoreNvrsVm(_backupService, resourceService, fileService, _resourceNotificationService);
        _confirmationDialogVm = new() { Margin = new Thickness(0, 200, 0, 0), Width = 400, Height = 300, ShowHeader = true, ShowActionButtons = false, CancelCommand = new DelegateCommand(() => { HideDialog(_confirmationDialogVm); }) };
        // In this class it only ever holds a BannerVm progress message. It has no header and no
        // action buttons, so the restore and replace routines hide it themselves when their
        // process ends or fails.
        SaveDialogVm = new DialogVm { Margin = new Thickness(0, 200, 0, 0), Width = 400, Height = 200, ShowHeader = false, ShowActionButtons = false };
    }

    public RestoreAppServerVm RestoreAppServerVm { get; set; }
    public RestoreNvrsVm RestoreNvrsVm { get; set; }

    public bool ShowGlobalSpinner
    {
        get => _showGlobalSpinner;
        set => SetProperty(ref _showGlobalSpinner, value);
    }

    public bool IsNvrExpanded
    {
        get => _isNvrExpanded;
        set => SetProperty(ref _isNvrExpanded, value);
    }

    /// <summary>
    /// Disposes any restore subscription still waiting on a notification, then the NVR child, then
    /// the base.
    /// </summary>
    public override void Dispose()
    {
        _restoreSubscription?.Dispose();
        RestoreNvrsVm.Dispose();
        base.Dispose();
    }

    /// <summary>
    /// Stops any restore still being awaited: the spinner is cleared and the pending subscription
    /// disposed, so its callbacks no longer drive a re-login or result message after logout.
    /// </summary>
    protected override void OnLogout()
    {
        ShowGlobalSpinner = false;
        _restoreSubscription?.Dispose();
        RestoreNvrsVm.Cleanup();
        ResetChangeStatus();
        base.OnLogout();
    }

    /// <summary>
    /// Reloads only when this section is selected, and collapses the NVR expander on each such
    /// reload. Load is started without being awaited, so the audit entry may be written while the
    /// backup data is still loading.
    /// </summary>
    public override async Task Handle(object metaInfo)
    {
        if (IsSelected)
        {
            Load(false);
            RestoreNvrsVm.IsLoaded = true;
            IsNvrExpanded = false;
        }
        await _auditLogger.Log("ConfigRestore", "Navigation", "Click",
            "Clicked to: Restore");
    }

    /// <summary>
    /// Marks the NVR child as not loaded, mirroring Handle, which sets it to true.
    /// </summary>
    public override void Unload()
    {
        base.Unload();
        ShowGlobalSpinner = false;
        RestoreNvrsVm.IsLoaded = false;
    }

    /// <summary>
    /// Resets change status, fetches backup info, then marshals the child updates onto the
    /// dispatcher. The spinner is shown only when suppressSpinner is false, and every caller in
    /// this class passes false. Without a current Application the fetched data is dropped and
    /// neither child is loaded.
    /// </summary>
    private async Task Load(bool suppressSpinner)
    {
        ResetChangeStatus();
        var backupInfos = await _backupService.GetBackupInfo();

        if (Application.Current?.Dispatcher is not null)
        {
            // The lambda is async, so the awaited dispatcher operation completes when the lambda
            // reaches its first pending await. Load can therefore return before both children have
            // finished loading.
            await Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                ShowGlobalSpinner = !suppressSpinner;
                await RestoreAppServerVm.LoadModel(backupInfos);
                await RestoreNvrsVm.LoadModel(backupInfos);
                ShowGlobalSpinner = false;
            });
        }
    }

    #region Restore Settings

    #region Restore AS

    /// <summary>
    /// Created on first access. ObservesProperty makes Prism re-query CanExecuteAppServerRestore
    /// whenever one of these child properties raises a change notification, which is how the button
    /// enables after a file is picked or uploaded.
    /// </summary>
    public ICommand RestorApplicationServerCommand => _restorApplicationServerCommand ??= new DelegateCommand(
            RestorApplicationServerConfirmationDialog, CanExecuteAppServerRestore)
        .ObservesProperty(() => RestoreAppServerVm.IsDirty)
        .ObservesProperty(() => RestoreAppServerVm.SelectedBackupFile)
        .ObservesProperty(() => RestoreAppServerVm.UploadedBackupFileDisplayName)
        .ObservesProperty(() => RestoreAppServerVm.UploadedBackupFileSuccess)
        .ObservesProperty(() => RestoreAppServerVm.ShowSpinner);

    private ICommand? _restorApplicationServerCommand;

    /// <summary>
    /// Example: IsDirty true, ShowSpinner false, no selected file and UploadedBackupFileSuccess
    /// true gives true; the same values with ShowSpinner true give false.
    /// </summary>
    private bool CanExecuteAppServerRestore()
    {
        return RestoreAppServerVm.IsDirty
               && !RestoreAppServerVm.ShowSpinner
               && (RestoreAppServerVm.SelectedBackupFile is not null || RestoreAppServerVm.UploadedBackupFileSuccess);
    }

    /// <summary>
    /// Only shows the confirmation. The restore starts from its OK command, which hides the dialog
    /// first so the shared instance is free for the result message.
    /// </summary>
    private void RestorApplicationServerConfirmationDialog()
    {
        _confirmationDialogVm.Content = new AlertVm()
        {
            Content = _localeService.GetLocaleString("restore__as_confirm"),
            OkContent = _localeService.GetLocaleString("restore"),
        };
        _confirmationDialogVm.Header = _localeService.GetLocaleString("restore__restore_as");

        _confirmationDialogVm.OkCommand = new DelegateCommand(() =>
        {
            HideDialog(_confirmationDialogVm);
            RestoreApplicationServer();
        });
        ShowDialog(_confirmationDialogVm);
    }

    #endregion Restore AS

    #region Restore NVR

    /// <summary>
    /// CanExecute is re-evaluated only when the restore child's IsDirty changes.
    /// </summary>
    public ICommand RestoreNvrCommand => _restoreNvrCommand ??= new DelegateCommand(
            RestoreNvrConfirmationDialog, CanExecuteRestoreNvr)
        .ObservesProperty(() => RestoreNvrsVm.NvrSettingRestoreVm.IsDirty);

    private ICommand? _restoreNvrCommand;

    private bool CanExecuteRestoreNvr()
    {
        return RestoreNvrsVm.NvrSettingRestoreVm.IsDirty;
    }

    private void RestoreNvrConfirmationDialog()
    {
        _confirmationDialogVm.Content = new AlertVm()
        {
            Content = _localeService.GetLocaleString("restore__nvr_restore_confirm"),
            OkContent = _localeService.GetLocaleString("restore"),
        };
        _confirmationDialogVm.Header = _localeService.GetLocaleString("restore");

        _confirmationDialogVm.OkCommand = new DelegateCommand(() =>
        {
            HideDialog(_confirmationDialogVm);
            RestoreNvr();
        });
        ShowDialog(_confirmationDialogVm);
    }

    #endregion Restore NVR

    #region RestoreAS

    /// <summary>
    /// async void so the dialog's OK command can start it. Exceptions from the request or from
    /// setting up the subscription land in the catch; the notification callbacks run later, after
    /// this method has returned.
    /// </summary>
    private async void RestoreApplicationServer()
    {
        try
        {
            var model = RestoreAppServerVm.GetModel();
            // A null model does nothing: no spinner, banner, message or reload.
            if (model is not null)
            {
                ShowGlobalSpinner = true;
                var backupResult = await _backupService.RestoreAppServer(model);
                ShowGlobalSpinner = false;
                // A null result means the backup service accepted the restore. Any non-null result
                // is handled as an error in the else branch.
                if (backupResult is null)
                {
                    SaveDialogVm.Content = new BannerVm
                    {
                        Content = _localeService.GetLocaleString("restore__restore_as_in_process")
                    };
                    ShowDialog(SaveDialogVm);

                    // Uses the id of the application-server entry in the chosen backup file. new
                    // Guid requires that id to be in Guid format, otherwise it throws and the
                    // catch below reports it.
                    var id = RestoreAppServerVm
                        .BackupFilesList.First(b => b.BackupId == model.BackupId).Servers
                        .FirstOrDefault(s =>
                            s.Server.ServerType ==
                            AppliedServerType.ApplicationServer)
                        .Server.ServerId;

                    // Waits for the server's password-reset event. The handler unsubscribes by the
                    // same id before switching _restoreSubscription to the app-server status
                    // stream.
                    _restoreSubscription = _resourceNotificationService.SubscribeSystemEvents(new Guid(id))
                                                                       .Subscribe(t =>
                                                                       {
                                                                           if (t.EventType == Dravavik.Common.Models.Enums.EventType.RestorePasswordReset &&
                                                                               t.SourceType == Dravavik.Common.Models.Enums.SourceType.AppServer)
                                                                           {
                                                                               _resourceNotificationService.UnSubscribeSystemEvents(new Guid(id));
                                                                               _restoreSubscription?.Dispose();
                                                                               _restoreSubscription = null;
                                                                               // Two-step handshake on the status stream. Example:
                                                                               // reports of true, false, false, true. The first
                                                                               // true is ignored because _readyForLogOutLogin is
                                                                               // false, the first false sets it and calls
                                                                               // RestoreInitiated, the second false is ignored, and
                                                                               // the final true clears the flag, logs back in and
                                                                               // shows the result.
                                                                               _restoreSubscription = GetAppServerStatus()
                                                                                   .Subscribe(async appServerStatus =>
                                                                                   {
                                                                                       if (!appServerStatus && !_readyForLogOutLogin)
                                                                                       {
                                                                                           _readyForLogOutLogin = true;
                                                                                           _authService.RestoreInitiated();
                                                                                       }
                                                                                       else if (appServerStatus && _readyForLogOutLogin)
                                                                                       {
                                                                                           _readyForLogOutLogin = false;
                                                                                           _restoreSubscription?.Dispose();
                                                                                           _restoreSubscription = null;
                                                                                           await _authService.LoginAfterLogout();

                                                                                           HideDialog(SaveDialogVm);

                                                                                           var message = _localeService.GetLocaleString("restore__proccess_completed");
                                                                                           var header = _localeService.GetLocaleString("restore__restore_as");

                                                                                           // The error, if any, comes from the password-reset
                                                                                           // event captured as t, not from the status value.
                                                                                           // The Value of its first ExtraData entry is used as
                                                                                           // a locale key.
                                                                                           var errorData = t.ExtraData;
                                                                                           if (errorData is not null)
                                                                                           {
                                                                                               header = "Error";
                                                                                               message = _localeService.GetLocaleString(errorData[0].Value.ToString());
                                                                                           }
                                                                                           ShowAppServerMessageAndReload(message, header);
                                                                                       }
                                                                                   });
                                                                           }
                                                                       });
                }
                else
                {
                    // Shows the localized text for the result's code, or the result's own Message
                    // when that lookup returns null.
                    var message =
                        _localeService.GetLocaleString(
                            backupResult is not null ? backupResult.Code.ToString() : null) ??
                        backupResult.Message;

                    var header = "Error";
                    ShowAppServerMessageAndReload(message, header);
                }
            }
        }
        catch (Exception ex)
        {
            // Resets what the success path may have left open: the spinner and the progress
            // banner.
            ShowGlobalSpinner = false;
            HideDialog(SaveDialogVm);
            ShowAppServerMessageAndReload(ex.Message, "Error");
        }
    }

    /// <summary>
    /// Shows an OK-only alert in the shared dialog. If the section is still selected, it also
    /// reloads the backup lists without awaiting the load.
    /// </summary>
    private void ShowAppServerMessageAndReload(string msg, string header)
    {
        _confirmationDialogVm.Content = new AlertVm
        {
            Content = msg,
            IsCancelVisible = false,
        };
        _confirmationDialogVm.Header = header;

        _confirmationDialogVm.OkCommand = new DelegateCommand(() =>
        {
            HideDialog(_confirmationDialogVm);
        });

        ShowDialog(_confirmationDialogVm);

        if (IsSelected)
        {
            Load(false);
        }
    }

    #endregion RestoreAS

    #region RestoreNVR

    /// <summary>
    /// Same request-then-wait flow as the application-server restore, but it waits on NVR
    /// backup/restore events for the NVR selected in the restore child and does not log in again.
    /// </summary>
    private async void RestoreNvr()
    {
        try
        {
            var model = RestoreNvrsVm.GetModelRestore();
            if (model is not null)
            {
                ShowGlobalSpinner = true;
                var restoreResult = await _backupService.RestoreNvr(model);
                ShowGlobalSpinner = false;
                if (restoreResult is null)
                {
                    SaveDialogVm.Content = new BannerVm
                    {
                        Content = _localeService.GetLocaleString("restore__nvr_restore_proccess_msg")
                    };
                    ShowDialog(SaveDialogVm);

                    var id = RestoreNvrsVm.NvrSettingRestoreVm.SelectedNvr.Server.ServerId;

                    _restoreSubscription = _resourceNotificationService
                                           .SubscribeNvrBackupRestoreEvents(new Guid(id))
                                           .Subscribe(async t =>
                                           {
                                               // Only a RestoreNvrSuccess event from an NVR ends
                                               // the wait. The ExtraData check still runs
                                               // afterwards, so a success-typed event that carries
                                               // extra data is shown as an error.
                                               if (t.EventType == Dravavik.Common.Models.Enums.EventType.RestoreNvrSuccess &&
                                t.SourceType == Dravavik.Common.Models.Enums.SourceType.NVR)
                                               {
                                                   _resourceNotificationService.UnSubscribeNvrBackupRestoreEvents(new Guid(id));
                                                   _restoreSubscription?.Dispose();
                                                   _restoreSubscription = null;

                                                   HideDialog(SaveDialogVm);

                                                   var message = _localeService.GetLocaleString("restore__proccess_completed");
                                                   var header = _localeService.GetLocaleString("restore__restore_nvr");

                                                   var errorData = t.ExtraData;
                                                   if (errorData is not null)
                                                   {
                                                       header = "Error";
                                                       message = _localeService.GetLocaleString(errorData[0].Value.ToString());
                                                   }
                                                   ShowMessageAndReload(message, header);
                                               }
                                           });
                }
                else
                {
                    var message =
                        _localeService.GetLocaleString(
                            restoreResult is not null ? restoreResult.Code.ToString() : null) ??
                        restoreResult.Message;
                    var header = "Error";

                    ShowMessageAndReload(message, header);
                }
            }

            // Runs whenever the try body completes, including for a null model and for an error
            // result, but not after an exception. It is written as soon as the request returns,
            // before any completion event.
            await AuditOnSave();
        }
        catch (Exception ex)
        {
            ShowGlobalSpinner = false;
            HideDialog(SaveDialogVm);
            ShowMessageAndReload(ex.Message, "Error");
        }
    }

    private async Task AuditOnSave()
    {
        await _auditLogger.Log("ConfigRestore", "Modification", "Update", "Nvr Restore attempted");
    }

    /// <summary>
    /// Two-argument overload used by NVR restore. Unlike the three-argument one, it keeps the
    /// constructor's CancelCommand and never logs in again.
    /// </summary>
    private void ShowMessageAndReload(string msg, string header)
    {
        _confirmationDialogVm.Content = new AlertVm
        {
            Content = msg,
            IsCancelVisible = false,
        };
        _confirmationDialogVm.Header = header;

        _confirmationDialogVm.OkCommand = new DelegateCommand(() =>
        {
            HideDialog(_confirmationDialogVm);
        });

        ShowDialog(_confirmationDialogVm);

        if (IsSelected)
        {
            Load(false);
        }

    }

    #endregion RestoreNVR

    #region Replace NVR

    /// <summary>
    /// Re-evaluated when the replace child's IsDirty, SelectedBackupFile or HasError changes.
    /// </summary>
    public ICommand ReplaceNvrCommand => _replaceNvrCommand ??= new DelegateCommand(
            ReplaceNvrConfirmationDialog, CanExecuteReplaceNvr)
        .ObservesProperty(() => RestoreNvrsVm.NvrSettingReplaceVm.IsDirty)
        .ObservesProperty(() => RestoreNvrsVm.NvrSettingReplaceVm.SelectedBackupFile)
        .ObservesProperty(() => RestoreNvrsVm.NvrSettingReplaceVm.HasError);

    private ICommand? _replaceNvrCommand;

    /// <summary>
    /// IsValidSelectedBackupFile is a method, so only the three observed properties trigger
    /// re-evaluation of this result.
    /// </summary>
    private bool CanExecuteReplaceNvr()
    {
        return RestoreNvrsVm.NvrSettingReplaceVm.IsDirty &&
               !RestoreNvrsVm.NvrSettingReplaceVm.HasError &&
               RestoreNvrsVm.NvrSettingReplaceVm.IsValidSelectedBackupFile();
    }

    /// <summary>
    /// The confirmation text carries a ###SOURCE_NVR_NAME### placeholder, which is filled with the
    /// display name of the NVR chosen in the replace child.
    /// </summary>
    private void ReplaceNvrConfirmationDialog()
    {
        _confirmationDialogVm.Content = new AlertVm()
        {
            Content = _localeService.GetLocaleString("restore__nvr_replace_confirm")
                .Replace("###SOURCE_NVR_NAME###", RestoreNvrsVm.NvrSettingReplaceVm.SelectedNvr.DisplayName),
            OkContent = _localeService.GetLocaleString("restore__replace_nvr"),
        };
        _confirmationDialogVm.Header = _localeService.GetLocaleString("restore__replace");

        _confirmationDialogVm.OkCommand = new DelegateCommand(() =>
        {
            HideDialog(_confirmationDialogVm);
            ReplaceNvr();
        });
        ShowDialog(_confirmationDialogVm);
    }

    #endregion Replace NVR

    #region ReplaceNVR

    /// <summary>
    /// Replace has no completion notification. After an accepted request the banner stays for a
    /// fixed two seconds, then success is reported and the user is logged in again.
    /// </summary>
    private async void ReplaceNvr()
    {
        try
        {
            var model = RestoreNvrsVm.GetModelReplace();
            if (model is not null)
            {
                ShowGlobalSpinner = true;
                var replaceResult = await _backupService.ReplaceNvr(model);
                ShowGlobalSpinner = false;
                if (replaceResult is null)
                {
                    SaveDialogVm.Content = new BannerVm
                    {
                        Content = _localeService.GetLocaleString("restore__nvr_replace_proccess_msg")
                    };
                    ShowDialog(SaveDialogVm);

                    await Task.Delay(2000);

                    HideDialog(SaveDialogVm);

                    var message = _localeService.GetLocaleString("restore__proccess_completed");
                    var header = _localeService.GetLocaleString("restore__replace_nvr");

                    // Passing true makes the overload await LoginAfterLogout before showing the
                    // message. The returned Task is not awaited here.
                    ShowMessageAndReload(message, header, true);
                }
                else
                {
                    var message =
                        _localeService.GetLocaleString(
                            replaceResult is not null ? replaceResult.Code.ToString() : null) ??
                        replaceResult.Message;
                    var header = "Error";
                    ShowMessageAndReload(message, header, false);
                }
            }
        }

        catch (Exception ex)
        {
            ShowGlobalSpinner = false;
            HideDialog(SaveDialogVm);
            ShowMessageAndReload(ex.Message, "Error", false);
        }
}

    /// <summary>
    /// With success true, the re-login completes before the message appears. OK and Cancel both get
    /// the same close command, overwriting the cancel command set in the constructor, which also
    /// only hid the dialog.
    /// </summary>
    private async Task ShowMessageAndReload(string msg, string header, bool success)
    {
        if (success)
        {
            await _authService.LoginAfterLogout();
        }

        _confirmationDialogVm.Content = new AlertVm
        {
            Content = msg,
            IsCancelVisible = false,
        };
        _confirmationDialogVm.Header = header;

        var closeCommand = new DelegateCommand(() =>
        {
            HideDialog(_confirmationDialogVm);
        });
        _confirmationDialogVm.OkCommand = closeCommand;
        _confirmationDialogVm.CancelCommand = closeCommand;

        ShowDialog(_confirmationDialogVm);

        if (IsSelected)
        {
            Load(false);
        }
    }

    #endregion ReplaceNVR

#endregion
}
