/*
 * View model for a relay action: the user picks a Relay-type resource and an Activate or
 * Deactivate state. Changing the relay resets the state to the loaded action's value, or to
 * Activate when nothing is loaded. LoadModel applies a stored action and then records
 * change-tracking baselines. Reset uses the stored action to undo edits before handing over to the
 * base.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Enums;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.Models.Rules;
using Action = Dravavik.Configuration.Models.Action;

namespace Dravavik.Configuration.ViewModels.Advanced.Actions.ActionItems;

public class OperateRelay : ActionItemBase
{
    #region Ctor

    public OperateRelay(IResourceService resourceService)
    {
        Type = "RelayAction";
        Text = "Operate Relay";
        // Only Relay-type resources are listed, sorted by name. With none, the item is disabled.
        ResourceModelList = [..resourceService.ResourceStreamModels
            .Where(v => v.ResourceType == Dravavik.Common.Models.ResourceType.Relay)
            .Select(v => new KeyValuePair<string, Guid>(v.Name, v.Id))
            .OrderBy(v => v.Key)];
        IsEnabled = ResourceModelList.Any();
        TrackErrors = true;
        StateList =
        [
            new KeyValuePair<string, bool>("Activate", true), new KeyValuePair<string, bool>("Deactivate", false)
        ];

        SelectedResourceModel = ResourceModelList.FirstOrDefault();
    }

    #endregion

    #region Properties

    private Action _action;

    public List<KeyValuePair<string, Guid>> ResourceModelList { get; }

    private KeyValuePair<string, Guid> _selectedResourceModel;

    public KeyValuePair<string, Guid> SelectedResourceModel
    {
        get => _selectedResourceModel;
        set => SetProperty(ref _selectedResourceModel, value, OnSelectedResourceModelChanged);
    }

    public List<KeyValuePair<string, bool>> StateList { get; }

    private KeyValuePair<string, bool> _selectedState;

    public KeyValuePair<string, bool> SelectedState
    {
        get => _selectedState;
        set => SetProperty(ref _selectedState, value);
    }

    #endregion

    #region Private Methods

    private void OnSelectedResourceModelChanged()
    {
        // This runs on every relay change, so switching relays discards a manually chosen state in
        // favour of the stored or default one.
        SelectedState = _action == null
            ? StateList.FirstOrDefault()
            : StateList.FirstOrDefault(v => v.Value == _action.Data.Activate);
    }

    #endregion

    #region Overrides

    public override void LoadModel(Action action)
    {
        _action = action;
        // RelayId is stored as text, so resources are matched by the string form of their Guid.
        // With no match, the default pair (null key, empty Guid) is selected.
        SelectedResourceModel = _action == null
            ? ResourceModelList.FirstOrDefault()
            : ResourceModelList.FirstOrDefault(v => v.Value.ToString() == _action.Data.RelayId);
        // The state is set explicitly because the relay callback only fires when the selection
        // actually changes.
        SelectedState = _action == null
            ? StateList.FirstOrDefault()
            : StateList.FirstOrDefault(v => v.Value == _action.Data.Activate);
        RegisterChanges();
    }

    public override ActionModel GetModel()
    {
        return new ActionModel()
        {
            Type = Type,
            Data = new RelayActionModel()
            {
                RelayId = SelectedResourceModel.Value.ToString(),
                activate = SelectedState.Value
            }
        };
    }

    private void RegisterChanges()
    {
        var model = SelectedResourceModel;
        // Both baselines compare by Key, so only a different label counts as a change.
        RegisterProp(nameof(SelectedResourceModel), () => SelectedResourceModel.Key != model.Key);
        var state = SelectedState;
        RegisterProp(nameof(SelectedState), () => SelectedState.Key != state.Key);
    }

    public override void Reset()
    {
        // If the relay differs from the stored one, restoring it lets its callback restore the
        // state as well; otherwise only the state is restored. Nothing is undone when no action
        // was loaded.
        if (IsDirty && _action != null)
        {
            var model = ResourceModelList.FirstOrDefault(v => v.Value.ToString() == _action.Data.RelayId);
            if (model.Value != SelectedResourceModel.Value)
                SelectedResourceModel = model;
            else
                SelectedState = StateList.FirstOrDefault(v => v.Value == _action.Data.Activate);
        }

        base.Reset();
    }

    public override void Dispose()
    {
        _action = null;
        base.Dispose();
    }

    public override string SelectedData => SelectedResourceModel.Key;

    #endregion
}
