/*
 * Runs a dialog that adds one access-control entry: the user picks an identifier type, enters the
 * device value, and saves. LoadModel has to run before each use, because it fills the type list,
 * blanks the fields and snapshots them for change tracking. SaveCommand re-evaluates
 * CanExecuteAddAccessList whenever one of the five edited properties changes, and that check also
 * switches the IP and MAC validation flags. On save, AddAccessList rejects values already present
 * in ExistingItemDetails, sends the model built by GetModel to the access-control service, and
 * closes through CloseCommand only on a non-null result.
 */
using System.Linq;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using System.Text.RegularExpressions;
using Dravavik.Common.UI.Constants;
using Dravavik.Common.UI.ViewModels;


namespace Dravavik.Configuration.ViewModels.SystemSettings.AccessList;

public class AccessControlAddDialogVm : ChangeNotifier
{
    IAccessControlService accessControlService;
    /// <summary>
    /// Built once in the constructor and reused for every failed add; its OK and Cancel commands
    /// both just hide it again.
    /// </summary>
    private readonly DialogVm _errorDialog;
    public AccessControlAddDialogVm(IAccessControlService accessControlService)
    {
        this.accessControlService = accessControlService;
        _errorDialog = new DialogVm
        {
            Margin = new System.Windows.Thickness(0, 200, 0, 0),
            Width = 400,
            Height = 200,
            Content = new AlertVm() { Content = "The entry could not be added", IsCancelVisible = false },
            ShowHeader = true,
            Header = "Error",
            CancelCommand = new DelegateCommand(() => HideDialog(_errorDialog)),
            OkCommand = new DelegateCommand(() => HideDialog(_errorDialog))
        };
    }


    //List to store all existing details for checking duplicates
    public List<AccessControlItemVm> ExistingItemDetails { get; set; }

    public void LoadModel()
    {
        this.ClearRegistries();
        ResetChangeStatus();

        // The position in this list becomes the identifier type sent to the service (see GetModel)
        // and selects the validation rule in CanExecuteAddAccessList, so the order IP, ID, MAC has
        // to stay fixed.
        IdentifierList = new List<string>()
        {
            _localeService.GetLocaleString("as_redundancy_ip"),
            _localeService.GetLocaleString("dravavik_id"),
            "MAC"
        };
        // Identifier is set before Details because the Identifier setter blanks Details as well.
        Identifier = string.Empty;
        Details = string.Empty;
        Description = string.Empty;
        Remarks = string.Empty;
        Status = true;
        // Called last so that the snapshot values captured are the blank defaults assigned just
        // above.
        RegisterProp();

    }

    /// <summary>
    /// Each property's current value is copied into a local, and the registered lambda reports a
    /// change when the live value differs from that copy; e.g. after LoadModel, typing "abc" into
    /// Remarks makes its check true, and clearing it back to "" makes it false again.
    /// </summary>
    private void RegisterProp()
    {
        var identifier = Identifier;
        RegisterProp(nameof(Identifier), () => Identifier != identifier);

        var details = Details;
        RegisterProp(nameof(Details), () => Details != details);

        var desc = Description;
        RegisterProp(nameof(Description), () => Description != desc);

        var rem = Remarks;
        RegisterProp(nameof(Remarks), () => Remarks != rem);

        bool stat = Status;
        RegisterProp(nameof(Status), () => Status != stat);
    }

    /// <summary>
    /// IdentifierType is the 1-based position of the selected type as a string: the IP entry gives
    /// "1", the ID entry "2", "MAC" "3"; a value not in the list gives IndexOf -1 and therefore
    /// "0".
    /// </summary>
    public AddAccessModel GetModel() => new AddAccessModel()
    {
        DeviceIdentifier = _details,
        IdentifierType = (IdentifierList.IndexOf(_identifier) + 1).ToString(),
        Description = _description,
        Remark = _remarks,
        Status = _status
    };

    private List<string> _identifierList;
    public List<string> IdentifierList
    {
        get
        {
            return _identifierList;
        }
        set
        {
            SetProperty(ref _identifierList, value);
        }
    }


    private string _identifier;

    public string Identifier
    {
        get => _identifier;
        set
        {
            // Blanking Details below also runs the Details setter, which clears the duplicate
            // warning.
            SetProperty(ref _identifier, value);
            //This makes details empty when changing Identifier type 
            Details = string.Empty;
        }
    }

    private string _details;
    public string Details
    {
        get => _details;
        set
        {
            SetProperty(ref _details, value);

            //Make duplicatemesage empty when details changes
            ShowDuplicateMACIpIdMessage = false;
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

    private bool _showMacValidationMessage;

    public bool ShowMACvalidationMessage
    {
        get => _showMacValidationMessage;
        set => SetProperty(ref _showMacValidationMessage, value);
    }

    private bool _showIPvalidationMessage;

    public bool ShowIPvalidationMessage
    {
        get => _showIPvalidationMessage;
        set => SetProperty(ref _showIPvalidationMessage, value);
    }
    private bool _showDuplicateMACIpIdMessage;

    public bool ShowDuplicateMACIpIdMessage
    {
        get => _showDuplicateMACIpIdMessage;
        set => SetProperty(ref _showDuplicateMACIpIdMessage, value);
    }
    


    public ICommand CloseCommand { get; set; }

    private DelegateCommand _saveCommand;

    public DelegateCommand SaveCommand
    {
        get
        {
            // Created lazily once; each ObservesProperty makes the command re-query
            // CanExecuteAddAccessList when that property raises a change notification.
            return _saveCommand ?? (_saveCommand = new DelegateCommand(AddAccessList, CanExecuteAddAccessList)
                .ObservesProperty(() => Identifier)
                .ObservesProperty(() => Details)
                .ObservesProperty(() => Description)
                .ObservesProperty(() => Remarks)
                .ObservesProperty(() => Status)
            );
        }
    }

    /// <summary>
    /// Starts from a non-blank type and then adds the rule for its list position: IP needs a dotted
    /// quad, ID any non-blank text, MAC six hex pairs. Both warning flags are cleared first and set
    /// again only for the active type, so a warning left by a previous type disappears when the
    /// type changes.
    /// </summary>
    private bool CanExecuteAddAccessList()
    {
        bool val = !string.IsNullOrWhiteSpace(Identifier);

        //Make validation message false before validting
        this.ShowIPvalidationMessage = false;
        this.ShowMACvalidationMessage = false;

        var identifierIndex = this.IdentifierList.IndexOf(Identifier);

        switch (identifierIndex)
        {
            case 0:
                val &= IsValidIpAddress(Details);
                ShowIPvalidationMessage = !IsValidIpAddress(Details);
                break;
            case 1:
                val &= !string.IsNullOrWhiteSpace(Details);
                break;
            case 2:
                val &= IsValidMacAddress(Details);
                ShowMACvalidationMessage = !IsValidMacAddress(Details);
                break;
            default:
                break;
        }

        return val;
    }

    private bool IsValidIpAddress(string address)
    {
        if (string.IsNullOrWhiteSpace(address))
            return false;

        Regex regex = new Regex(@"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b", RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);
        return regex.IsMatch(address);
    }

    private static bool IsValidMacAddress(string macAddress)
    {
        if (string.IsNullOrWhiteSpace(macAddress))
            return false;

        // Anchored at both ends, so the whole value must be six hex pairs joined by ':' or '-',
        // such as "00:1A:2B:3C:4D:5E"; a bare "001A2B3C4D5E" fails.
        Regex regex = new Regex(@"^([0-9A-Fa-f]{2}[:-]){5}([0-9A-Fa-f]{2})$", RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);
        return regex.IsMatch(macAddress);
    }

    /// <summary>
    /// async void, so any exception has to be handled here; the catch hides the spinner as well,
    /// since the failure can come after it was shown.
    /// </summary>
    private async void AddAccessList()
    {
        try
        {
            // Exact, case-sensitive string comparison, so "00:1a:2b:3c:4d:5e" and
            // "00:1A:2B:3C:4D:5E" count as different entries.
            ShowDuplicateMACIpIdMessage = ExistingItemDetails.Any(k => k.Details.Equals(Details));

            // Returns before any service call; the flag stays set until Details is edited again.
            if (ShowDuplicateMACIpIdMessage)
                return;

            var model = GetModel();
            ShowProgressSpinner();
            var result = await accessControlService.AddAccessList(model);
            HideProgressSpinner();
            // A failed call gives no result: the dialog stays open with the error shown.
            if (result is null)
            {
                ShowDialog(_errorDialog);
                return;
            }
            // The dialog closes only after the service call succeeds.
            CloseCommand.Execute(null);
        }
        catch (Exception)
        {
            HideProgressSpinner();
            ShowDialog(_errorDialog);
        }

    }
}
