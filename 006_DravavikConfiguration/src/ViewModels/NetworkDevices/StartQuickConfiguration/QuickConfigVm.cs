/*
 * Runs the quick setup page. Handle loads what discovery found and whether the server already has
 * a default admin password; ExecuteStartCommand sends all of it with the entered login; each
 * QuickStartProgress notification fetches the report and ends the running state. IsRunning is the
 * shared state: it gates both commands, takes the server's replies to start and abort, and is
 * cleared on the dispatcher once a report is loaded. The setters of DefaultPasswordExists,
 * DefaultAdminPassword and IsRunning re-check the commands' CanExecute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Prism.Commands;
using Dravavik.Common.Models;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.StartQuickConfiguration;

/// <summary>
/// The Start Quick Configuration section: what discovery found, and a quick setup that adds it
/// all with the given device login (and the default admin password while none is set). The
/// server's report is shown once it says the setup ended.
/// </summary>
public class QuickConfigVm : ConfigSectionBaseVm
{
    private readonly IQuickConfigService _quickConfigService;
    private readonly IDeviceDiscoveryService _deviceDiscoveryService;
    private readonly CompositeDisposable _disposables = new();
    private DelegateCommand _startCommand;
    private DelegateCommand _abortCommand;

    public QuickConfigVm(IQuickConfigService quickConfigService, IDeviceDiscoveryService deviceDiscoveryService,
        IConfigNotificationService configNotificationService)
    {
        _quickConfigService = quickConfigService;
        _deviceDiscoveryService = deviceDiscoveryService;

        DisplayName = "Start Quick Configuration";
        IconKey = ConfigIconKeys.StartQuickConfiguration;
        SectionCategory = SectionCategory.NetworkDevices;
        Order = 0;

        // The notification's value is not read; any progress notification loads the report.
        _disposables.Add(configNotificationService.QuickStartProgress.Subscribe(_ => LoadReport()));
    }

    #region Properties

    public DeviceDiscovery Discovery
    {
        get;
        set => SetProperty(ref field, value);
    }

    public bool DefaultPasswordExists
    {
        get;
        // Both password properties re-check StartCommand, since its last condition depends on the
        // two together.
        set => SetProperty(ref field, value, () => StartCommand.RaiseCanExecuteChanged());
    }

    public string DefaultAdminPassword
    {
        get;
        set => SetProperty(ref field, value, () => StartCommand.RaiseCanExecuteChanged());
    }

    public string UserName
    {
        get;
        set => SetProperty(ref field, value);
    }

    public string Password
    {
        get;
        set => SetProperty(ref field, value);
    }

    public bool IsRunning
    {
        get;
        // Start is enabled only while idle and Abort only while running, so both are re-checked on
        // each change.
        set => SetProperty(ref field, value, () => { StartCommand.RaiseCanExecuteChanged(); AbortCommand.RaiseCanExecuteChanged(); });
    }

    public QuickSetupReport Report
    {
        get;
        set => SetProperty(ref field, value);
    }

    /// <summary>
    /// Needs something discovered, no setup running, and an admin password where the server has
    /// none yet.
    /// </summary>
    public DelegateCommand StartCommand => _startCommand ??= new DelegateCommand(ExecuteStartCommand,
        () => !IsRunning && (Discovery?.Devices?.Any() == true || Discovery?.NVRs?.Any() == true)
              && (DefaultPasswordExists || !string.IsNullOrWhiteSpace(DefaultAdminPassword)));

    public DelegateCommand AbortCommand => _abortCommand ??= new DelegateCommand(async () =>
    {
        // When the server refuses the abort, IsRunning stays true and Abort stays enabled.
        if (await _quickConfigService.QuickSetupAbort()) IsRunning = false;
    }, () => IsRunning);

    #endregion

    public override async Task Handle(object metaInfo)
    {
        await _auditLogger.Log("ConfigQuickConfiguration", "Navigation", "Click", "Clicked to: StartQuickConfiguration");
        // Nothing reloads while a setup runs, so returning to the page keeps the running state and
        // the current report.
        if (IsSelected && !IsRunning)
        {
            ShowGlobalSpinner = true;
            Report = null;
            Discovery = await _deviceDiscoveryService.GetAllDeviceDiscovery();
            // A null reply counts as no password set, so StartCommand then needs
            // DefaultAdminPassword to be typed.
            DefaultPasswordExists = (await _quickConfigService.GetDefaultPwdExistence())?.Exists ?? false;
            // Re-checked here because setting Discovery does not raise CanExecuteChanged.
            StartCommand.RaiseCanExecuteChanged();
            ShowGlobalSpinner = false;
        }
    }

    /// <summary>
    /// The devices keep their addresses; a blank login sends no credentials.
    /// </summary>
    private async void ExecuteStartCommand()
    {
        // When the server already has a password, null is sent instead of the typed one. Example:
        // UserName "admin" gives one credential whose Password is Base64Encode("admin", Password);
        // a blank or whitespace UserName gives an empty list whatever the password field holds.
        var model = new QuickStartModel
        {
            Devices = Discovery.Devices,
            NVRs = Discovery.NVRs,
            DefaultAdminPassword = DefaultPasswordExists ? null : DefaultAdminPassword,
            AvailableCredentials = string.IsNullOrWhiteSpace(UserName) ? new List<AvailableCredential>() : new List<AvailableCredential>
            {
                new AvailableCredential { Credentials = new Credentials { Username = UserName, Password = _quickConfigService.Base64Encode(UserName, Password) } }
            }
        };
        // The old report is cleared before starting; IsRunning takes the server's reply, so a
        // refused start leaves Start enabled. The start is logged in both cases.
        Report = null;
        IsRunning = await _quickConfigService.QuickSetupStart(model);
        await _auditLogger.Log("ConfigQuickConfiguration", "Modification", "Start", "Quick setup started");
    }

    private async void LoadReport()
    {
        Report = await _quickConfigService.QuickSetupReport();
        // Clearing IsRunning after the report is set re-enables Start and disables Abort.
        await this.RunOnDispatcher(() => IsRunning = false);
    }

    public override void Dispose()
    {
        _disposables.Dispose();
        base.Dispose();
    }
}
