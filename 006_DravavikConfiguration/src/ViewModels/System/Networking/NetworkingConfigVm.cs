/*
 * Edits the outgoing email server settings of the application server. Load fetches the settings,
 * fills the fields, and then records them as the baseline through RegisterProp. Host, Port and
 * SenderAddress re-run Validate on each change, and the error state gates both the test command
 * and the page. Save either deletes the settings or sends an update, depending on Host, and on
 * success makes the saved values the new baseline. The test dialog sends its mail with GetModel,
 * so it uses the values on screen.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Prism.Commands;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.ViewModels.SystemSettings.Networking;

/// <summary>
/// The email server the application server sends its mails through, loaded and saved through the
/// email settings of IVideoChannelService; saving a blank host removes the settings. TestEmailVm
/// sends a test mail with the settings on screen, saved or not.
/// </summary>
internal class NetworkingConfigVm : ConfigSectionBaseVm
{
    private readonly IVideoChannelService _videoChannelService;
    private readonly DialogVm _testEmailDialogVm;
    private DelegateCommand _testEmailCommand;
    private string _host;
    private int _port;
    private string _senderAddress;
    private bool _secured;
    private string _username;
    private string _password;
    private string _status;

    public NetworkingConfigVm(IVideoChannelService videoChannelService)
    {
        _videoChannelService = videoChannelService;

        DisplayName = "Networking";
        IconKey = IconKeys.Networking;
        SectionCategory = SectionCategory.System;
        Order = 2;
        TrackErrors = true;

        // The dialog's send action is SendTestMail here, so the mail is built from this section's
        // fields.
        TestEmailVm = new TestEmailVm(new DelegateCommand(SendTestMail));
        TestEmailVm.CancelCommand = new DelegateCommand(() => HideDialog(_testEmailDialogVm));
        _testEmailDialogVm = new DialogVm
        {
            Margin = new Thickness(0, 100, 0, 0),
            Width = 500,
            Height = 450,
            ShowHeader = true,
            Header = "Test Email",
            Content = TestEmailVm,
            CancelCommand = TestEmailVm.CancelCommand,
            ShowActionButtons = false
        };
    }

    public TestEmailVm TestEmailVm { get; }

    public string Host
    {
        get => _host;
        // The validation rule spans Host, Port and SenderAddress, so a change in any one of them
        // validates all three again.
        set => SetProperty(ref _host, value, Validate);
    }

    public int Port
    {
        get => _port;
        set => SetProperty(ref _port, value, Validate);
    }

    public string SenderAddress
    {
        get => _senderAddress;
        set => SetProperty(ref _senderAddress, value, Validate);
    }

    public bool Secured
    {
        get => _secured;
        set => SetProperty(ref _secured, value);
    }

    public string Username
    {
        get => _username;
        set => SetProperty(ref _username, value);
    }

    public string Password
    {
        get => _password;
        set => SetProperty(ref _password, value);
    }

    /// <summary>
    /// The outcome of the last save or test mail.
    /// </summary>
    public string Status
    {
        get => _status;
        set => SetProperty(ref _status, value);
    }

    /// <summary>
    /// Opens the test mail dialog; it needs a server without errors on screen.
    /// </summary>
    public DelegateCommand TestEmailCommand => _testEmailCommand ??= new DelegateCommand(() =>
        {
            TestEmailVm.Refresh();
            ShowDialog(_testEmailDialogVm);
        }, () => !string.IsNullOrWhiteSpace(Host) && !HasError)
        .ObservesProperty(() => Host).ObservesProperty(() => HasError);

    public override async Task Handle(object metaInfo)
    {
        // The settings are fetched only while this section is the one shown.
        if (IsSelected) Load();

        await _auditLogger.Log(nameof(UiComponent.ConfigNetworking), nameof(AuditType.Navigation),
            nameof(AuditOpType.Click), $"{UiStrings.ClickedTo}: {DisplayName}");
    }

    public override void Reset(bool suppressSpinner)
    {
        // A reset reloads from the server and drops the edits; while the tab is switching, it does
        // nothing.
        if (IsSelected && !IsSwitchingTab) Load();
    }

    public override async Task Save(bool suppressSpinner)
    {
        ShowGlobalSpinner = !suppressSpinner;
        bool saved;
        // A blank host is taken as removing the server, so no update model is sent.
        if (string.IsNullOrWhiteSpace(Host))
        {
            saved = await _videoChannelService.DeleteEmailServerModelData();
        }
        else
        {
            // The server answers an error model; an empty one (code 0) is success.
            var error = await _videoChannelService.UpdateEmailServerData(GetModel());
            // For example, a code of 0 or a null answer counts as saved, while any other code
            // shows the locale text for that code.
            saved = error == null || error.Code == 0;
            if (!saved) Status = _localeService.GetLocaleString(error.Code.ToString());
        }
        ShowGlobalSpinner = false;

        // After a failed save, the edits and the old baseline stay, so the page stays dirty.
        if (!saved) return;
        Status = string.Empty;
        ResetChangeStatus();
        // The saved values become the new baseline, so the page is clean until the next edit.
        RegisterProp();
        await _auditLogger.Log(nameof(UiComponent.ConfigNetworking), nameof(AuditType.Modification),
            nameof(AuditOpType.Update), UiStrings.EmailServerChanged);
    }

    private async void Load()
    {
        try
        {
            // The old checks are cleared before the fields are set, and RegisterProp runs last, so
            // loading is not counted as an edit.
            ClearRegistries();
            ResetChangeStatus();
            ShowGlobalSpinner = true;
            var settings = await _videoChannelService.GetEmailServerSetting();
            ShowGlobalSpinner = false;

            Host = settings?.Host;
            // With no settings stored, every field is blank and the port is 0; since the host is
            // blank, this is not an error.
            Port = settings?.Port ?? 0;
            SenderAddress = settings?.DefaultSenderAddress;
            Secured = settings?.Secured ?? false;
            Username = settings?.Credentials?.Username;
            Password = settings?.Credentials?.Password;
            Status = string.Empty;
            RegisterProp();
        }
        catch (Exception)
        {
            // If the fetch fails, the fields keep their previous values and no baseline is
            // registered.
            ShowGlobalSpinner = false;
        }
    }

    /// <summary>
    /// The loaded (or saved) values are the baseline the page is dirty against.
    /// </summary>
    private void RegisterProp()
    {
        // Each value is copied into a local variable before its check, so the check compares
        // against this moment and not against the current field.
        var host = Host;
        RegisterProp(nameof(Host), () => Host != host);
        var port = Port;
        RegisterProp(nameof(Port), () => Port != port);
        var sender = SenderAddress;
        RegisterProp(nameof(SenderAddress), () => SenderAddress != sender);
        var secured = Secured;
        RegisterProp(nameof(Secured), () => Secured != secured);
        var username = Username;
        RegisterProp(nameof(Username), () => Username != username);
        var password = Password;
        RegisterProp(nameof(Password), () => Password != password);
    }

    /// <summary>
    /// A server needs a port and a valid sender address; a blank host (no server) has no error.
    /// </summary>
    private void Validate()
    {
        // For example, host "mail" with port 0 or 70000 is an error, and so is port 25 with an
        // invalid sender; a blank host is never an error.
        SetError(!string.IsNullOrWhiteSpace(Host) && (Port is <= 0 or > 65535 || !SenderAddress.IsValidEmailAddress()));
    }

    /// <summary>
    /// Credentials are always sent, even when username and password are blank.
    /// </summary>
    private EmailServerSettingUpdateModel GetModel() => new()
    {
        Host = Host,
        Port = Port,
        DefaultSenderAddress = SenderAddress,
        Secured = Secured,
        Credentials = new Credentials { Username = Username, Password = Password }
    };

    private async void SendTestMail()
    {
        try
        {
            // The dialog is hidden before the call, so only the spinner shows while the mail is
            // sent.
            HideDialog(_testEmailDialogVm);
            ShowGlobalSpinner = true;
            var response = await _videoChannelService.SendTestMail(new TestEMailModel
            {
                EmailServerSettings = GetModel(),
                MailMessage = new Mailmessage
                {
                    From = SenderAddress,
                    To = [TestEmailVm.To],
                    Subject = TestEmailVm.Subject,
                    Body = TestEmailVm.Body
                }
            });
            // An error code takes precedence; otherwise a result means sent, and no result means
            // failed.
            Status = response?.Error != null
                ? _localeService.GetLocaleString(response.Error.Code.ToString())
                : response?.Result != null ? UiStrings.TestEmailSent : UiStrings.TestEmailFailed;
        }
        catch (Exception)
        {
            Status = UiStrings.TestEmailFailed;
        }
        finally
        {
            ShowGlobalSpinner = false;
        }
    }
}
