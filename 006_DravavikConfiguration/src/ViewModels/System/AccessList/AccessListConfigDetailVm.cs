/*
 * Drives the edit panel for one or more selected access-list rows. LoadModel takes the selection,
 * fills the editable fields when one row is selected, and registers change checks so IsDirty
 * follows edits; Save and Cancel are enabled from that state. Saving a single row checks the
 * identifier format, refuses a Details value that another row in ExistingItemDetails already uses,
 * sends the model and then writes an audit entry. Enabling or disabling sends the whole selection
 * as one bulk request, counts completion events from the notification service, and runs
 * ReloadDataCommand once every request has reported.
 */
using Prism.Commands;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using SystemEvent = Dravavik.Common.Models.Notifications.SystemEvent;

namespace Dravavik.Configuration.ViewModels.SystemSettings.AccessList;

public class AccessListConfigDetailVm : ChangeNotifier
{
    private readonly IAuditLogger _auditLogger;
    private readonly IAccessControlService _accessControlService;
    private DelegateCommand _saveCommand;
    private DelegateCommand _cancelCommand;
    private DelegateCommand<string> _enableDisableCommand;
    private readonly DialogVm _errorDialog;

    /// <summary>
    /// _requestCount is the number of requests in the current bulk operation and _progressCount is
    /// the number of events received so far; both go back to zero when the count is reached.
    /// </summary>
    private int _requestCount, _progressCount;
    private IDisposable _subscription;

    private bool _multipleSelected;

    /// <summary>
    /// Every row currently in the list, used only by the duplicate check; the selected row itself
    /// is skipped by Id.
    /// </summary>
    public List<AccessControlItemVm> ExistingItemDetails { get; set; }

    public List<AccessControlItemVm> AccessControlItemVms
    {
        get => _accessControlItem;
        set => SetProperty(ref _accessControlItem, value);
    }

    public Guid Id { get; set; }

    private readonly IConfigNotificationService _configNotificationService;

    /// <summary>
    /// Command to reload the data after a change.
    /// </summary>
    public ICommand ReloadDataCommand { get; set; }

    public AccessListConfigDetailVm(IAccessControlService accessControlService, INotificationService notificationService, IConfigNotificationService configNotificationService)
    {
        _auditLogger = _loggerFactory.GetAuditLogger(LoggerCategory.ConfigLogger);
        _accessControlService = accessControlService;
        _notificationService = notificationService;
        _configNotificationService = configNotificationService;
        TrackErrors = true;
        _errorDialog = new DialogVm
        {
            Margin = new System.Windows.Thickness(0, 200, 0, 0),
            Width = 400,
            Height = 200,
            Content = new AlertVm() { Content = "The changes could not be saved", IsCancelVisible = false },
            ShowHeader = true,
            Header = "Error",
            CancelCommand = new DelegateCommand(() => HideDialog(_errorDialog)),
            OkCommand = new DelegateCommand(() => HideDialog(_errorDialog))
        };
    }

    /// <summary>
    /// Earlier state is reset before the new values are set, and RegisterProp runs after them, so
    /// each change check compares against the freshly loaded value. With several items selected, no
    /// text fields are loaded and only Status is tracked; with none, the section is hidden and Id
    /// becomes Guid.Empty.
    /// </summary>
    public void LoadModel(params AccessControlItemVm[] selectedItems)
    {
        ClearRegistries();
        ResetChangeStatus();
        SetError(false);
        AccessControlItemVms = selectedItems.ToList();
        if (AccessControlItemVms?.Any() == true)
        {
            ShowDetailSection = true;
            MultipleSelected = selectedItems.Length > 1;
            ShowDuplicateMACIpIdMessage = false;
            if (!MultipleSelected)
            {
                LoadSingleSelection(selectedItems[0]);
            }
            RegisterProp();
        }
        else
        {
            Id = Guid.Empty;
            ShowDetailSection = false;
        }
    }

    private void LoadSingleSelection(AccessControlItemVm selectedItem)
    {
        Id = selectedItem.Id;
        IdentifierList = new List<string>
        {
            _localeService.GetLocaleString("as_redundancy_ip"),
            _localeService.GetLocaleString("dravavik_id"),
            "MAC"
        };
        // Details is set before Identifier, so its setter validates against the previous
        // identifier; the Identifier setter then validates again with the new one.
        Details = selectedItem.Details;
        Identifier = IdentifierList.FirstOrDefault(id => id.Equals(selectedItem.Identifier));
        Description = selectedItem.Description;
        Remarks = selectedItem.Remarks;
        Status = selectedItem.Status;
    }

    /// <summary>
    /// Saving needs unsaved changes and, while errors are tracked, no current error; the two
    /// observed properties re-run this check.
    /// </summary>
    public DelegateCommand SaveCommand => _saveCommand ??= new DelegateCommand(ExecuteSaveCommand, () => IsDirty && (!TrackErrors || !HasError))
                                                                            .ObservesProperty<bool>(() => IsDirty)
                                                                            .ObservesProperty<bool>(() => HasError);

    /// <summary>
    /// A duplicate only shows the duplicate message and returns without saving; any exception from
    /// the check or the service shows the error dialog.
    /// </summary>
    public async void ExecuteSaveCommand()
    {
        try
        {
            if (IsDuplicateMacIpId())
            {
                return;
            }
            var accessModel = GetModel();
            if (!await _accessControlService.SaveAccessControlItem(Id, accessModel))
            {
                ShowDialog(_errorDialog);
                return;
            }
            // The audit entry is written only after the save call succeeds.
            await AuditOnSave();
        }
        catch (Exception)
        {
            ShowDialog(_errorDialog);
        }
    }

    private async Task AuditOnSave()
    {
        await _auditLogger.Log("ConfigAccessList", "Modification", "Update", $"AccessList modified");
    }

    public DelegateCommand CancelCommand => _cancelCommand ??= new DelegateCommand(ExecuteCancelCommand, () => IsDirty)
                                                                            .ObservesProperty<bool>(() => IsDirty);

    /// <summary>
    /// Reloading the same selection puts each field back to the item's values, which these edits
    /// never change, and clears the dirty state.
    /// </summary>
    public void ExecuteCancelCommand() => LoadModel(AccessControlItemVms.ToArray());

    public DelegateCommand<string> EnableDisableCommand => _enableDisableCommand ??= new DelegateCommand<string>(ExecuteEnableDisableCommand);

    /// <summary>
    /// param must be "0" or "1"; anything else, including null, is ignored. The counters are set
    /// before the request goes out, and the subscription starts only when the service accepts it.
    /// </summary>
    private async void ExecuteEnableDisableCommand(string param)
    {
        try
        {
            if (param is null || !int.TryParse(param, out int status) || status < 0 || status > 1)
            {
                return;
            }

            var bulkModel = GetBulkUpdateModel();

            _requestCount = bulkModel.Requests.Count;
            _progressCount = 0;
            if (await _accessControlService.AccessControlBulkUpdate(status, bulkModel))
            {
                Subscribe(bulkModel.BulkId);
            }
            else
            {
                ShowDialog(_errorDialog);
            }
        }
        catch (Exception)
        {
            ShowDialog(_errorDialog);
        }
    }

    /// <summary>
    /// Each selected row becomes one request with its own new RequestId, all under one new BulkId;
    /// for example three selected rows give three requests, and the reload waits for three events.
    /// </summary>
    internal AccessListBulkUpdateModel GetBulkUpdateModel()
    {
        var requests = new List<AccessRequest>();
        foreach (var item in AccessControlItemVms)
        {
            requests.Add(new AccessRequest
            {
                Id = item.Id,
                RequestId = Guid.NewGuid()
            });
        }

        return new AccessListBulkUpdateModel
        {
            BulkId = Guid.NewGuid(),
            Requests = requests
        };
    }

    private void Subscribe(Guid bulkId)
    {
        _subscription = _configNotificationService.SubscribeBulkOperation(bulkId).Subscribe(ProcessBulkOperation);
    }

    /// <summary>
    /// Each event counts as one finished request, whatever it contains. When the count reaches the
    /// total, for example on the third event of three, the subscription is disposed and the list is
    /// reloaded.
    /// </summary>
    private void ProcessBulkOperation(SystemEvent v)
    {
        _progressCount += 1;

        if (_progressCount == _requestCount)
        {
            ResetBulkOperations();
            ReloadDataCommand?.Execute(null);
        }
    }
    private void ResetBulkOperations()
    {
        _requestCount = 0;
        _progressCount = 0;
        _subscription?.Dispose();
    }
    private void RegisterProp()
    {
        if (!MultipleSelected)
        {
            var ident = Identifier;
            RegisterProp(nameof(Identifier), () => Identifier != ident);

            var det = Details;
            RegisterProp(nameof(Details), () => Details != det);

            var desc = Description;
            RegisterProp(nameof(Description), () => Description != desc);

            var rem = Remarks;
            RegisterProp(nameof(Remarks), () => Remarks != rem);
        }

        var stat = Status;
        RegisterProp(nameof(Status), () => Status != stat);
    }

    /// <summary>
    /// IdentifierType is the label's position plus one, so "MAC" at index 2 becomes "3", which
    /// matches AccessControlItemVm.Load. A null or unknown label gives IndexOf -1 and so "0".
    /// </summary>
    public AccessModel GetModel()
    {
        return new AccessModel
        {
            Id = Id.ToString(),
            DeviceIdentifier = _details,
            IdentifierType = $"{IdentifierList.IndexOf(_identifier) + 1}",
            Description = _description,
            Remark = _remarks,
            Status = _status
        };
    }

    public bool MultipleSelected
    {
        get => _multipleSelected;
        set => SetProperty(ref _multipleSelected, value);
    }
    public List<string> IdentifierList
    {
        get => _identifierList;
        set => SetProperty(ref _identifierList, value);
    }

    private string _identifier;

    public string Identifier
    {
        get => _identifier;
        set
        {
            SetProperty(ref _identifier, value);
            ShowValidationErrors();
        }
    }

    private string _details;

    public string Details
    {
        get => _details;
        set
        {
            SetProperty(ref _details, value);
            // Any edit to Details hides the duplicate message, so it shows again only after the
            // next save attempt.
            ShowDuplicateMACIpIdMessage = false;
            ShowValidationErrors();
        }
    }

    private string _description;

    public string Description
    {
        get => _description;
        set => SetProperty(ref _description, value);
    }

    private string _remarks;

    public string Remarks
    {
        get => _remarks;
        set => SetProperty(ref _remarks, value);
    }

    private bool _status;

    public bool Status
    {
        get => _status;
        set => SetProperty(ref _status, value);
    }

    private bool showMACvalidationMessage;

    public bool ShowMACvalidationMessage
    {
        get => showMACvalidationMessage;
        set => SetProperty(ref showMACvalidationMessage, value);
    }
    private bool showIPvalidationMessage;

    public bool ShowIPvalidationMessage
    {
        get => showIPvalidationMessage;
        set => SetProperty(ref showIPvalidationMessage, value);
    }
    private bool showDuplicateMACIpIdMessage;
    public bool ShowDuplicateMACIpIdMessage
    {
        get => showDuplicateMACIpIdMessage;
        set => SetProperty(ref showDuplicateMACIpIdMessage, value);
    }
    private bool showDetailSection;
    public bool ShowDetailSection
    {
        get => showDetailSection;
        private set => SetProperty(ref showDetailSection, value);
    }
    private List<AccessControlItemVm> _accessControlItem;
    private List<string> _identifierList;

    /// <summary>
    /// Only the IP label (index 0) and the MAC label (index 2) get a format check; the ID label and
    /// an unknown label get none. The error state combines both format flags with the duplicate
    /// flag.
    /// </summary>
    private void ShowValidationErrors()
    {
        ShowIPvalidationMessage = false;
        ShowMACvalidationMessage = false;

        switch (IdentifierList.IndexOf(Identifier))
        {
            case 0:
                ShowIPvalidationMessage = !IsValidIpAddress(Details);
                break;

            case 2:
                ShowMACvalidationMessage = !IsValidMacAddress(Details);
                break;
            default:
                break;
        }

        SetError(ShowIPvalidationMessage || ShowMACvalidationMessage || ShowDuplicateMACIpIdMessage);
    }

    public bool IsDuplicateMacIpId()
    {
        // Uses an exact, case-sensitive string comparison against every other row. The current
        // item is skipped by matching Id, so saving again with an unchanged value does not count
        // as a duplicate.
        ShowDuplicateMACIpIdMessage = ExistingItemDetails.Any(k => k.Id != Id && k.Details.Equals(Details));
        return ShowDuplicateMACIpIdMessage;
    }

    private static bool IsValidMacAddress(string macAddress)
    {
        if (string.IsNullOrWhiteSpace(macAddress))
        {
            return false;
        }

        // Six pairs of hex digits separated by ':' or '-', anchored at both ends; the separators
        // may be mixed, so "00:1A-2B:3C:4D:5E" passes.
        var macAddressRegex =
            new Regex(@"^([0-9A-Fa-f]{2}[:-]){5}([0-9A-Fa-f]{2})$", RegexOptions.IgnoreCase |
                                                                    RegexOptions.IgnorePatternWhitespace);
        return macAddressRegex.IsMatch(macAddress);
    }

    private bool IsValidIpAddress(string address)
    {
        if (string.IsNullOrWhiteSpace(address))
        {
            return false;
        }

        var ipAddressRegex =
            new Regex(
                @"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b",
                RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);
        return ipAddressRegex.IsMatch(address);
    }
}
