/*
 * Holds one access-list row for display. Load copies an AccessModel into change-notifying
 * properties that the list binds to, and turns the numeric identifier type into a localized label.
 * The label list is built from the same keys, in the same order, as
 * AccessListConfigDetailVm.IdentifierList, because the detail view writes the type back as that
 * list's index plus one.
 */
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.Common;

namespace Dravavik.Configuration.ViewModels.SystemSettings.AccessList;

public class AccessControlItemVm : ChangeNotifier, INavigationalItem
{
    private readonly List<string> _identifierList;
    private AccessModel _accessModel;

    public AccessControlItemVm()
    {
        // Position matters: index 0 stands for type 1, index 1 for type 2, and index 2 ("MAC") for
        // type 3.
        _identifierList = new List<string>
        {
            _localeService.GetLocaleString("as_redundancy_ip"),
            _localeService.GetLocaleString("dravavik_id"),
            "MAC",
        };
    }

    public void Load(AccessModel accessModel)
    {
        _accessModel = accessModel;

        Id = new Guid(_accessModel.Id);
        // Only the strings "1" to "3" pick a label. For example "3" gives "MAC", while "7", "0",
        // "abc" or null all fall back to the first label instead of throwing.
        if (int.TryParse(_accessModel.IdentifierType, out int typeId) && typeId is >= 1 and <= 3)
        {
            Identifier = _identifierList[typeId - 1];
        }
        else
        {
            Identifier = _identifierList[0];
        }
        Details = _accessModel.DeviceIdentifier;
        Description = _accessModel.Description;
        Remarks = _accessModel.Remark;
        Status = _accessModel.Status;
    }

    public ICommand SelectCommmand { get; set; }

    public ICommand SelectRowCommmand { get; set; }

    public DelegateCommand<INavigationalItem> RemoveItemCommand { get; set; }
    public DelegateCommand<INavigationalItem> RemoveItemMouseHoverCommand { get; set; }

    public Guid Id { get; set; }

    private bool _isSelected;

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    private string _identifier;

    public string Identifier
    {
        get => _identifier;
        set => SetProperty(ref _identifier, value);
    }

    private string _details;

    public string Details
    {
        get => _details;
        set => SetProperty(ref _details, value);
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
}
