/*
 * Edits an action that runs a VAX action plan. The constructor lists VAX action plan resources as
 * name keys paired with the resource id and the plan id. It enables the item only when that list
 * has entries, offers one Execute command, and takes the partner id from the external partner
 * named VAX, or the empty Guid as a string. LoadModel, OnItemSelected and Reset pick the resource
 * whose id equals the action's SourceId, falling back to the first entry, and GetModel writes the
 * selection back as name, partner, source id and plan id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Partners;
using Dravavik.Configuration.Contracts;


namespace Dravavik.Configuration.ViewModels.Advanced.Actions.ActionItems;

public class VaxActionPlan : ActionItemBase
{
    private bool _isActive;
    private Models.Action _action;
    private readonly IRulesService _rulesService;
    private bool _isLoading;
    /// <summary>
    /// Key is the resource name, Item1 the resource id matched against SourceId, and Item2 the plan
    /// id sent as the execute command id.
    /// </summary>
    private KeyValuePair<string, Tuple<Guid, int>> _selectedResourceModel;
    private KeyValuePair<string, int> _selectedCommand;
    private string _partnerId;

    public VaxActionPlan(IRulesService rulesService, IResourceService resourceService, List<ExternalPartner> externalPartners)
    {
        _rulesService = rulesService;
        Type = "VAXActionPlan";
        Text = "Vax Action Plan";
        ResourceModelList = resourceService.ResourceStreamModels
            .Where(v => v.ResourceType == ResourceType.VAXActionPlanResource)
            .Select(v => new KeyValuePair<string, Tuple<Guid, int>>(v.Name, new Tuple<Guid, int>(v.Id, v.VaxActionPlan.Id))).ToList();
        IsEnabled = ResourceModelList.Any();

        CommandList = new List<KeyValuePair<string, int>>(1)
        {
            new KeyValuePair<string, int>("Execute", 52),
        };

        // With no matching resources the selection is the default pair with a null Key, and
        // IsEnabled is false.
        SelectedResourceModel = ResourceModelList.FirstOrDefault();
        SelectedCommand = CommandList.FirstOrDefault();

        // LoadModel replaces this with the loaded action's own PartnerId.
        _partnerId = externalPartners?.FirstOrDefault(v => v.Name == "VAX")?.Id ?? Guid.Empty.ToString();
    }

    public bool IsLoading
    {
        get => _isLoading;
        set => SetProperty(ref _isLoading, value);
    }

    public List<KeyValuePair<string, Tuple<Guid, int>>> ResourceModelList
    {
        get;
        set;
    }

    public KeyValuePair<string, Tuple<Guid, int>> SelectedResourceModel
    {
        get => _selectedResourceModel;
        set => SetProperty(ref _selectedResourceModel, value);
    }

    public List<KeyValuePair<string, int>> CommandList
    {
        get;
        set;
    }

    public KeyValuePair<string, int> SelectedCommand
    {
        get => _selectedCommand;
        set => SetProperty(ref _selectedCommand, value);
    }

    public override void LoadModel(Models.Action action)
    {
        _isActive = true;
        _action = action;
        // With null Data the partner id becomes null instead of the VAX partner found at
        // construction.
        _partnerId = action.Data?.PartnerId.ToString();
        // The SourceId lookup is used when it finds a resource; a null Key falls back to the first
        // entry. For example, a SourceId equal to the second entry's id selects the second entry,
        // and an unknown SourceId selects the first.
        SelectedResourceModel = (_action == null ? ResourceModelList.FirstOrDefault() : ResourceModelList.FirstOrDefault(v => v.Value.Item1 == action.Data?.SourceId)).Key == null ?
            ResourceModelList.FirstOrDefault() :
            (_action == null ? ResourceModelList.FirstOrDefault() : ResourceModelList.FirstOrDefault(v => v.Value.Item1 == action.Data?.SourceId));

        RegisterChanges();
    }

    public override Models.Rules.ActionModel GetModel()
    {
        return new Models.Rules.ActionModel
        {
            Type = Type,
            Data = new Models.Rules.VAXActionPlanModel
            {
                ActionPlanName = SelectedResourceModel.Key,
                PartnerId = _partnerId,
                SourceId = SelectedResourceModel.Value.Item1.ToString(),
                ExecuteActionPlanCommand = new Models.Rules.ExecuteActionPlanCommand
                {
                    Id = SelectedResourceModel.Value.Item2,
                }
            }
        };
    }

    private void RegisterChanges()
    {
        var val = SelectedResourceModel;
        // Only names are compared, so switching to another resource with the same name does not
        // mark the item dirty.
        RegisterProp(nameof(SelectedResourceModel), () => SelectedResourceModel.Key != val.Key);
        var val2 = SelectedCommand;
        RegisterProp(nameof(SelectedCommand), () => SelectedCommand.Key != val2.Key);
    }

    public override void OnItemSelected()
    {
        _isActive = true;
        // An error is flagged only when the selected command has a null Key, as when CommandList
        // is empty.
        SetError(SelectedCommand.Key == null, false);
        // Re-selecting the item restores the saved resource; with an unmatched SourceId this
        // falls back to the first entry.
        var selected = _action == null ? ResourceModelList.FirstOrDefault() : ResourceModelList.FirstOrDefault(v => v.Value.Item1 == _action.Data?.SourceId);
        SelectedResourceModel = selected.Key == null ? ResourceModelList.FirstOrDefault() : selected;
        base.OnItemSelected();
    }

    public override void Reset()
    {
        // The item stays active only while a saved action exists.
        _isActive = _action != null;
        if (IsDirty && _action != null)
        {
            var model = ResourceModelList.FirstOrDefault(v => v.Value.Item1 == _action.Data?.SourceId);
            // As in LoadModel, an unmatched SourceId falls back to the first entry.
            if (model.Key == null) model = ResourceModelList.FirstOrDefault();
            // The selection is replaced only when the resource id differs; an equal id leaves the
            // current pair untouched.
            if (model.Value.Item1 != SelectedResourceModel.Value.Item1)
            {
                SelectedResourceModel = model;
            }
        }
        base.Reset();
    }
    public override void Dispose()
    {
        _action = null;
        base.Dispose();
    }
    /// <summary>
    /// This is the selected resource name, or null when nothing is selected.
    /// </summary>
    public override string SelectedData => SelectedResourceModel.Key;
}
