/*
 * View model for a URL action: the user picks a URL resource, a monitor, a tile and, optionally,
 * target users chosen in a modal dialog. LoadModel copies a stored action into these selections.
 * It also keeps the fields that have no control on the form, so GetModel can write them back
 * unchanged. Changing the monitor sets whether a tile can be chosen, whether the user picker
 * shows, and the validation result, through OnSelectedMonitorIdChanged. RegisterChanges runs last
 * in LoadModel, so the change-tracking baselines are the loaded values.
 */
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.Models.Rules;
using Action = Dravavik.Configuration.Models.Action;

namespace Dravavik.Configuration.ViewModels.Advanced.Actions.ActionItems;

public class OpenWebPage : ActionItemBase
{
    #region Ctor

    public OpenWebPage(IRulesService rulesService, IGenericService genericService, IResourceService resourceService,
        List<Item> monitorIdList)
    {
        Type = "UrlAction";
        Text = "Open Web Page";
        // Only Url-type resources are offered, sorted by name. A null source list gives an empty
        // list, which leaves the item disabled and makes ValidateError always report an error.
        ResourceModelList = resourceService.ResourceStreamModels?
            .Where(v => v.ResourceType == Dravavik.Common.Models.ResourceType.Url)
            .Select(v => new KeyValuePair<string, Guid>(v.Name, v.Id))
            .OrderBy(v => v.Key).ToList() ?? [];
        IsEnabled = ResourceModelList.Any();
        MonitorIdList = monitorIdList;
        // Tiles 1 to 36 use their number as both label and value. The placeholder inserted at
        // index 0 has value 0, giving 37 entries in all.
        TileList = Enumerable.Range(1, 36).Select(v=> new KeyValuePair<string, int>(v.ToString(), v)).ToList();
        TileList.Insert(0, new KeyValuePair<string, int>("Select tile", 0));
        _usersListDialogVm = new UsersListDialogVm(rulesService, genericService);
        // The dialog's Ok and Cancel buttons bind to the lazily created command properties, so
        // those commands are created here.
        _selectUserdialogVm = new DialogVm
        {
            Margin = new Thickness(0, 50, 0, 0),
            Width = 900,
            Height = 650,
            ShowHeader = true,
            Content = _usersListDialogVm,
            Header = "Users",
            ShowActionButtons = true,
            CancelCommand = CancelDialogCommand,
            CancelCaptionKey = "cancel",
            OkCommand = OkDialogCommand,
            OkCaptionKey = "apply"
        };
        // Defaults are set after the dialog exists. Setting the monitor runs
        // OnSelectedMonitorIdChanged, and the next line then puts the tile back to the
        // placeholder.
        SelectedResourceModel = ResourceModelList.FirstOrDefault();
        SelectedMonitorId = MonitorIdList.FirstOrDefault();
        SelectedTile = TileList.FirstOrDefault();
    }

    #endregion

    #region Properties

    private UsersListDialogVm _usersListDialogVm;

    private DialogVm _selectUserdialogVm;
    private string _selectedUser;
    private bool _canShowUser;
    private Action _action;
    private bool _internal;
    private string _name;
    private bool _notifyOnScheduleUpdate;
    private int _priotiry;
    private SourceType _sourceType;
    public string SelectedUser
    {
        get => _selectedUser;
        set => SetProperty(ref _selectedUser, value);
    }
    public bool CanShowUser
    {
        get => _canShowUser;
        set => SetProperty(ref _canShowUser, value);
    }
    public List<KeyValuePair<string, Guid>> ResourceModelList { get; }

    private KeyValuePair<string, Guid> _selectedResourceModel;

    public KeyValuePair<string, Guid> SelectedResourceModel
    {
        get => _selectedResourceModel;
        set => SetProperty(ref _selectedResourceModel, value, OnSelectedResourceModelChanged);
    }

    public List<Item> MonitorIdList { get; set; }

    private Item _selectedMonitorId;

    public Item SelectedMonitorId
    {
        get => _selectedMonitorId;
        set => SetProperty(ref _selectedMonitorId, value, OnSelectedMonitorIdChanged);
    }
    private void OnSelectedMonitorIdChanged()
    {
        // The two placeholder-like monitor names disable tile selection. Any other monitor enables
        // it and picks the stored tile while an action is pending, otherwise the placeholder.
        if (SelectedMonitorId.Name is "Select Monitor" or "Alarm Monitor")
            IsTileEnabled = false;
        else
        {
            IsTileEnabled = true;
            SelectedTile = _action == null ? TileList.FirstOrDefault() : TileList.FirstOrDefault(v => v.Value == _action.Data.TileNumber);
        }

        // The user picker is only offered for the Select Monitor entry. _action is cleared once
        // its tile has been applied, so later monitor changes reset the tile to the placeholder
        // instead of the loaded tile.
        CanShowUser = SelectedMonitorId.Name == "Select Monitor";
        _action = null;

        if (IsEnabled)
            ValidateError();
    }

    private List<Targets> _targets;

    public List<Targets> Targets
    {
        get => _targets;
        set => SetProperty(ref _targets, value);
    }

    public List<KeyValuePair<string, int>> TileList { get; }

    private KeyValuePair<string, int> _selectedTile;
    
    public KeyValuePair<string, int> SelectedTile
    {
        get => _selectedTile;
        set => SetProperty(ref _selectedTile, value, ()=> {

            if (IsEnabled)
                ValidateError();
        });
    }

    private DelegateCommand _editCommand;
    public DelegateCommand EditCommand => _editCommand ??= new DelegateCommand(ExecuteEditCommand);

    private DelegateCommand _okDialogCommand;
    public DelegateCommand OkDialogCommand => _okDialogCommand ??= new DelegateCommand(ExecuteOkDialogCommand);

    private DelegateCommand _cancelDialogCommand;
    public DelegateCommand CancelDialogCommand => _cancelDialogCommand ??= new DelegateCommand(ExecuteCancelDialogCommand);

    private bool _isTileEnabled;

    public bool IsTileEnabled
    {
        get => _isTileEnabled;
        set => SetProperty(ref _isTileEnabled, value);
    }

    #endregion

    #region Private Methods

    private void ExecuteEditCommand()
    {
        // The dialog is seeded with the current Targets each time it opens.
        _usersListDialogVm.LoadModel(Targets);
        ShowDialog(_selectUserdialogVm);
    }

    private void ExecuteOkDialogCommand()
    {
        HideDialog(_selectUserdialogVm);
        var userSource = _usersListDialogVm.GetSelectedUser();
        var hasUserSource = userSource is not null && userSource.Any();
        // The label is All Users when the dialog's all-users flag is set or nothing was chosen,
        // otherwise Custom. Targets still receives every returned name as a Username target, or
        // null if the dialog returned null.
        SelectedUser =  _usersListDialogVm.IsAllUsersSelected || !hasUserSource ? "All Users" : "Custom";
        Targets =
            userSource?.Select(v => new Targets() { TargetType = "Username", TargetValue = v.Name })
                .ToList();
    }

    private void ExecuteCancelDialogCommand()
    {
        HideDialog(_selectUserdialogVm);
    }
    
    private void OnSelectedResourceModelChanged()
    {
    }

    private void ValidateError()
    {
        // It is an error when a tile is required but the placeholder (key Select tile or value 0)
        // is selected, or when no URL resources exist. Example: a regular monitor with tile 0 is
        // an error, while Alarm Monitor with tile 0 is not.
        var isError = (IsTileEnabled && SelectedTile.Key == "Select tile") ||
                      (_selectedTile.Value is 0 && IsTileEnabled) || ResourceModelList.Count == 0;
        SetError(isError);
    }

    #endregion

    #region Overrides

    public override void LoadModel(Action action)
    {
        _action = action;
        // The fields below have no controls on the form; they are kept so GetModel can return them
        // unchanged.
        Targets = action.Data.Targets;
        _internal = action.Data.Internal;
        _name = action.Data.Name;
        _notifyOnScheduleUpdate = action.Data.NotifyOnScheduleUpdate;
        _priotiry = action.Data.Priotiry;
        _sourceType = action.Data.SourceType;
        SelectedResourceModel=
            _action == null ? 
                ResourceModelList.FirstOrDefault() :
                 ResourceModelList.FirstOrDefault(v => v.Value == _action.Data.SourceId);
        // Cleared so the monitor callback runs even when the stored monitor is already selected.
        _selectedMonitorId = null;
        // The stored monitor is matched by Value; if nothing matches, the first entry is used.
        SelectedMonitorId = action != null ?
             MonitorIdList.FirstOrDefault(v=>v.Value == _action.Data?.MonitorId) ??
             MonitorIdList.FirstOrDefault() : MonitorIdList.FirstOrDefault();
        
        // This runs after the monitor callback. The label only reflects whether the loaded Targets
        // list is non-empty.
        SelectedUser = _targets != null && _targets.Any() ? "Custom" : "All Users";
        RegisterChanges();
    }

    public override ActionModel GetModel()
    {
        // SourceId is the selected resource's Guid as a string. TileNumber is 0 when the
        // placeholder is selected.
        return new ActionModel()
        {
            Type = Type,
            Data = new UrlActionModel()
            {
                SourceId = SelectedResourceModel.Value.ToString(),
                Internal = _internal,
                MonitorId = SelectedMonitorId.Value,
                Name = _name,
                NotifyOnScheduleUpdate = _notifyOnScheduleUpdate,
                Priotiry = _priotiry,
                SourceType = _sourceType.ToString(),
                Targets = _targets,
                TileNumber = SelectedTile.Value
            }
        };

    }

    #endregion

    /// <summary>
    /// Snapshots the current selections as baselines. Resource and tile compare by Key, while
    /// monitor and Targets compare by reference, so a new but equal Targets list, as the Ok command
    /// assigns, still counts as a change.
    /// </summary>
    private void RegisterChanges()
    {
        var model = SelectedResourceModel;
        RegisterProp(nameof(SelectedResourceModel), () => SelectedResourceModel.Key != model.Key);
        var monitorId = SelectedMonitorId;
        RegisterProp(nameof(SelectedMonitorId), () => !ReferenceEquals(SelectedMonitorId, monitorId));
        var selectedTile = SelectedTile;
        RegisterProp(nameof(SelectedTile), () => SelectedTile.Key != selectedTile.Key);
        var target = Targets;
        RegisterProp(nameof(Targets), () => !ReferenceEquals(Targets, target));
        var selectedUser = _selectedUser;
        RegisterProp(nameof(SelectedUser), () => SelectedUser != selectedUser);
    }

    public override string SelectedData => SelectedResourceModel.Key;
}
