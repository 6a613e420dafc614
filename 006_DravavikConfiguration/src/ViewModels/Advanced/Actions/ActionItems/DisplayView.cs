/*
 * Edits a rule's "ViewAction" step: the view to show, the monitor, and the user targets. LoadModel
 * fills the selections from a saved action and records their load-time values for the dirty
 * checks. The users dialog edits Targets, and GetModel turns the current selections back into an
 * ActionModel. Reset reloads the saved action after edits.
 */
using System.Windows;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Action = Dravavik.Configuration.Models.Action;
using ActionModel = Dravavik.Configuration.Models.Rules.ActionModel;
using ViewActionModel = Dravavik.Configuration.Models.Rules.ViewActionModel;

namespace Dravavik.Configuration.ViewModels.Advanced.Actions.ActionItems
{
    /// <summary>
    /// Action item that shows a saved view on a chosen monitor or, with no monitor chosen, to all
    /// users or the users picked in the users dialog (as Display Live Video does).
    /// </summary>
    public class DisplayView : ActionItemBase
    {
        private readonly IDialogService _dialogService;
        private readonly UsersListDialogVm _usersListDialogVm;
        private readonly DialogVm _selectUserDialogVm;

        private KeyValuePair<string, Guid> _selectedResourceModel;
        private Item _selectedMonitorId;
        private string _selectedUser;
        private bool _canShowUser;
        private List<Targets> _targets;
        private Action _action;

        private DelegateCommand _editCommand;
        private DelegateCommand _okDialogCommand;
        private DelegateCommand _cancelDialogCommand;

        public DisplayView(IRulesService rulesService, IGenericService genericService, IResourceService resourceService,
            List<Item> monitorIdList, IDialogService dialogService)
        {
            _dialogService = dialogService;

            Type = "ViewAction";
            Text = "Display View";

            // Only saved views are offered, as name/id pairs sorted by name. The list is fixed at
            // construction, so views added later appear only in a newly built item.
            ResourceModelList = resourceService.ResourceStreamModels.Where(v => v.ResourceType == ResourceType.View)
                .Select(v => new KeyValuePair<string, Guid>(v.Name, v.Id))
                .OrderBy(v => v.Key).ToList();

            IsEnabled = ResourceModelList.Any();

            MonitorIdList = monitorIdList;

            // The users dialog and its content are built once and reused on every edit. Reading
            // CancelDialogCommand and OkDialogCommand in the initializer creates those commands
            // here.
            _usersListDialogVm = new UsersListDialogVm(rulesService, genericService);
            _selectUserDialogVm = new DialogVm
            {
                Margin = new Thickness(0, 50, 0, 0),
                Width = 650,
                Height = 500,
                ShowHeader = true,
                Content = _usersListDialogVm,
                Header = "Users",
                ShowActionButtons = true,
                CancelCommand = CancelDialogCommand,
                CancelCaptionKey = "cancel",
                OkCommand = OkDialogCommand,
                OkCaptionKey = "apply"
            };

            // With no views, FirstOrDefault yields a default pair whose Key is null, and the
            // SelectedResourceModel setter reports this as an error.
            SelectedResourceModel = ResourceModelList.FirstOrDefault();
            SelectedMonitorId = MonitorIdList.FirstOrDefault();
            SelectedUser = "All Users";
        }

        public List<KeyValuePair<string, Guid>> ResourceModelList { get; }

        public KeyValuePair<string, Guid> SelectedResourceModel
        {
            get => _selectedResourceModel;
            set => SetProperty(ref _selectedResourceModel, value, () => SetError(_selectedResourceModel.Key == null, false));
        }

        public List<Item> MonitorIdList { get; set; }

        public Item SelectedMonitorId
        {
            get => _selectedMonitorId;
            // The user picker is offered only while no monitor is targeted. An item whose Value is
            // null, or no item at all, sets CanShowUser to true.
            set => SetProperty(ref _selectedMonitorId, value, () => CanShowUser = _selectedMonitorId?.Value == null);
        }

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

        public List<Targets> Targets
        {
            get => _targets;
            set => SetProperty(ref _targets, value);
        }

        public DelegateCommand EditCommand => _editCommand ??= new DelegateCommand(ExecuteEditCommand);
        public DelegateCommand OkDialogCommand => _okDialogCommand ??= new DelegateCommand(ExecuteOkDialogCommand);
        public DelegateCommand CancelDialogCommand => _cancelDialogCommand ??= new DelegateCommand(ExecuteCancelDialogCommand);

        private void ExecuteEditCommand()
        {
            _usersListDialogVm.InitUser();
            _usersListDialogVm.LoadModel(Targets);
            _dialogService.ShowDialog(_selectUserDialogVm);
        }

        private void ExecuteOkDialogCommand()
        {
            var model = _usersListDialogVm.GetSelectedUser();
            // The label is "All Users" when everything was ticked, nothing was ticked, or no list
            // came back; otherwise it is "Custom". Targets is still rebuilt from the returned
            // users, each as a Username target holding the user's Name.
            SelectedUser = (_usersListDialogVm.IsAllUsersSelected || !(model?.Any() ?? false)) ? "All Users" : "Custom";
            Targets = model?.Select(v => new Targets { TargetType = "Username", TargetValue = v.Name }).ToList();
            _dialogService.HideDialog(_selectUserDialogVm);
        }

        private void ExecuteCancelDialogCommand()
        {
            _dialogService.HideDialog(_selectUserDialogVm);
        }

        public override void LoadModel(Action action)
        {
            // Registrations from an earlier load are cleared first, so the dirty checks below
            // compare only against this action.
            ClearRegistries();

            _action = action;
            Targets = action?.Data?.Targets;
            // A saved SourceId that matches no listed view yields the default pair, which sets the
            // error at the end.
            SelectedResourceModel = ResourceModelList.FirstOrDefault(v => v.Value == action?.Data?.SourceId);
            // A saved monitor that is not in the list falls back to the list's first monitor.
            SelectedMonitorId = MonitorIdList.FirstOrDefault(v => v.Value == action?.Data?.MonitorId) ?? MonitorIdList.FirstOrDefault();
            SelectedUser = Targets?.Any() == true ? "Custom" : "All Users";

            var model = SelectedResourceModel;
            // The dirty checks compare against load-time values captured in locals. The view
            // compares by name, and the monitor against the loaded item. Targets compares by list
            // reference, so any list assigned by OK counts as a change, even one with the same
            // users.
            RegisterProp(nameof(SelectedResourceModel), () => SelectedResourceModel.Key != model.Key);
            var monitorId = SelectedMonitorId;
            RegisterProp(nameof(SelectedMonitorId), () => SelectedMonitorId != monitorId);
            var targets = Targets;
            RegisterProp(nameof(Targets), () => Targets != targets);

            SetError(SelectedResourceModel.Key == null, false);
        }

        public override ActionModel GetModel()
        {
            // SourceId is the selected view's id as text. MonitorId is null when no monitor is
            // chosen or the chosen item has no value.
            return new ActionModel
            {
                Type = Type,
                Data = new ViewActionModel
                {
                    SourceId = SelectedResourceModel.Value.ToString(),
                    MonitorId = SelectedMonitorId?.Value,
                    Targets = _targets
                }
            };
        }

        public override void OnItemSelected()
        {
            // Choosing this action type picks the first view and the first monitor again, but
            // leaves Targets and SelectedUser unchanged.
            SelectedResourceModel = ResourceModelList.FirstOrDefault();
            SelectedMonitorId = MonitorIdList.FirstOrDefault();
            SetError(SelectedResourceModel.Key == null, false);
        }

        public override void Reset()
        {
            // IsDirty is read before base.Reset runs. The saved action is reloaded only when
            // something had changed and an action had been loaded.
            var dirty = IsDirty;
            base.Reset();
            if (dirty && _action != null) LoadModel(_action);
        }

        public override string SelectedData => SelectedResourceModel.Key;

        public override void Dispose()
        {
            // The item owns the users dialog and its content, so both are disposed with it.
            _action = null;
            _usersListDialogVm.Dispose();
            _selectUserDialogVm.Dispose();
            base.Dispose();
        }
    }
}
