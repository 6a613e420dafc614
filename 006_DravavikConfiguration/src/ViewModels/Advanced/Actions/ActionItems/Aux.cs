/*
 * Edits an auxiliary-command action: the user picks an Io resource, the rules service is asked for
 * that resource's commands, and the user picks one of them. Changing SelectedResourceModel starts
 * an asynchronous command load, and its result is assigned to CommandList. Setting CommandList
 * then selects a command and registers that command's change tracking; both setters react only
 * while IsEnabled is true. LoadModel, Reset and OnItemSelected each drive this chain by setting
 * SelectedResourceModel, and _action holds the saved action that selections are matched against.
 * GetModel packs the current selections back into an ActionModel.
 */
using GongSolutions.Wpf.DragDrop.Utilities;
using Prism.Commands;
using Prism.Ioc;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Windows;
using Dravavik.Common.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models.Rules;
using Dravavik.Configuration.Services;

namespace Dravavik.Configuration.ViewModels.Advanced.Actions.ActionItems;

public class Aux : ActionItemBase
{
    /// <summary>
    /// Set by Reset when it switches back to the saved resource; the next OnCommandListChanged
    /// clears it and calls base.Reset once the reloaded commands are selected.
    /// </summary>
    private bool _isResetting;
    private readonly IRulesService? _rulesService;
    private List<KeyValuePair<string, Guid>> _resourceModelList = null!;
    private KeyValuePair<string, Guid> _selectedResourceModel;
    private List<KeyValuePair<string, string>> _commandList = null!;
    private KeyValuePair<string, string> _selectedCommand;
    private bool _isLoading;
    private Dravavik.Configuration.Models.Action? _action;
    private Guid _sourceId;
    /// <summary>
    /// A missing command marks an error in OnCommandListChanged only while this is true; LoadModel
    /// and OnItemSelected set it, and Reset sets it to whether a saved action exists.
    /// </summary>
    private bool _isActive;
    /// <summary>
    /// Replaced on each resource change after the previous source is cancelled.
    /// </summary>
    private CancellationTokenSource _cts = new CancellationTokenSource();

    public Aux(IRulesService rulesService, IResourceService resourceService)
    {
        Type = "AuxAction";
        Text = "Aux";
        _rulesService = rulesService;
        Init(resourceService);
    }

    private void Init(IResourceService resourceService)
    {
        // Keeps only Io resources as name/Id pairs sorted by name; a null resource collection
        // gives an empty list, which leaves IsEnabled false.
        ResourceModelList = resourceService.ResourceStreamModels
            ?.Where(v => v.ResourceType == Dravavik.Common.Models.ResourceType.Io)
            .Select(v => new KeyValuePair<string, Guid>(v.Name, v.Id))
            .OrderBy(v => v.Key).ToList() ?? new List<KeyValuePair<string, Guid>>();

        // When false, the SelectedResourceModel and CommandList setters neither load commands nor
        // select one.
        IsEnabled = ResourceModelList.Any();
    }

    public List<KeyValuePair<string, Guid>> ResourceModelList
    {
        get => _resourceModelList;
        set => SetProperty(ref _resourceModelList, value);
    }


    public KeyValuePair<string, Guid> SelectedResourceModel
    {
        get => _selectedResourceModel;
        set
        {
            // Prism runs the callback only when the value actually changed, so reselecting the
            // same resource does not reload commands.
            SetProperty(ref _selectedResourceModel, value, () =>
            {
                if (IsEnabled)
                    OnSelectedResourceModelChanged();
            });
        }
    }

    public List<KeyValuePair<string, string>> CommandList
    {
        get => _commandList;
        set
        {
            SetProperty(ref _commandList, value, () =>
            {
                if (IsEnabled)
                    OnCommandListChanged();
            });
        }
    }

    public KeyValuePair<string, string> SelectedCommand
    {
        get => _selectedCommand;
        set => SetProperty(ref _selectedCommand, value);
    }

    public bool IsLoading
    {
        get => _isLoading;
        set => SetProperty(ref _isLoading, value);
    }

    /// <summary>
    /// Being async void, it cannot be awaited, so LoadModel and Reset carry on while CommandList
    /// still holds the previous list.
    /// </summary>
    private async void OnSelectedResourceModelChanged()
    {
        await _cts.CancelAsync();
        _cts = new CancellationTokenSource();
        // Marks an error while commands load; OnCommandListChanged re-evaluates it once a list
        // arrives.
        SetError(true, false);

        if (_rulesService != null)
        {
            try
            {
                IsLoading = true;
                // Queries by the resource Id as a string; a null model or null Commands still
                // assigns a new empty list, so OnCommandListChanged runs.
                var model = await _rulesService.GetAuxiliaryCommands(SelectedResourceModel.Value.ToString());
                CommandList = model?.Commands?.Select(v => new KeyValuePair<string, string>(ProcessDisplayText(v), v))?.ToList() ?? new List<KeyValuePair<string, string>>();
                // This is skipped when the call throws; the catch below clears it instead.
                IsLoading = false;
            }
            catch (Exception)
            {
                IsLoading = false;
                // On failure the error stays set with the second flag true, and CommandList keeps
                // its previous contents.
                SetError(true, true);
            }
        }
    }

    private void OnCommandListChanged()
    {
        // With a saved action, picks the entry whose raw command matches; without one, the first
        // entry. No match yields a default pair whose Key is null.
        SelectedCommand = _action == null ? CommandList.FirstOrDefault() : CommandList.FirstOrDefault(v => v.Value == _action.Data.AuxCommand.Command);

        var oldCommand = SelectedCommand;
        // The command just chosen becomes the baseline: SelectedCommand counts as changed only
        // when its Key differs from it.
        RegisterProp(nameof(SelectedCommand), () => SelectedCommand.Key != oldCommand.Key);

        if (_isResetting)
        {
            _isResetting = false;
            // Finishes a Reset that had to switch resources, so the baseline is reset only after
            // the saved command is reselected from the reloaded list.
            base.Reset();
        }

        SetError(SelectedCommand.Key == null && _isActive, false);
    }

    /// <summary>
    /// Example: "tt:Zoom|In" becomes "Zoom In", and "Mute" becomes "Mute Activate".
    /// </summary>
    private string ProcessDisplayText(string v)
    {
        var t = v;
        if (t.StartsWith("tt:")) t = t.Substring(3);
        return t.IndexOf('|') > -1 ? t.Replace('|', ' ') : $"{t} Activate";
    }

    public override void LoadModel(Dravavik.Configuration.Models.Action action)
    {
        ClearRegistries();
        _isActive = true;
        _action = action;
        _sourceId = _action.Data.SourceId;
        // Starts the asynchronous command load, so the next line picks from the list present now;
        // OnCommandListChanged reselects the saved command when the new list arrives.
        SelectedResourceModel = _action == null ? ResourceModelList.FirstOrDefault() : ResourceModelList.FirstOrDefault(v => v.Value == action.Data.AuxCommand?.SourceId);
        SelectedCommand = (_action == null ? CommandList?.FirstOrDefault() : CommandList?.FirstOrDefault(v => v.Value == _action.Data.AuxCommand.Command)) ?? default;
        RegisterChanges();
        SetError(SelectedCommand.Key == null, false);
    }

    public override ActionModel GetModel()
    {
        return new ActionModel
        {
            Type = Type,
            Data = new AuxActionModel
            {
                SourceId = _sourceId.ToString(),
                AuxCommand = new AuxCommand
                {
                    SourceId = SelectedResourceModel.Value.ToString(),
                    Command = SelectedCommand.Value    
                }
            }
        };   
    }

    private void RegisterChanges()
    {
        // The resource chosen at load time is the baseline; only a different Key counts as a
        // change.
        var oldResourceModel = SelectedResourceModel;
        RegisterProp(nameof(SelectedResourceModel), () => SelectedResourceModel.Key != oldResourceModel.Key);
    }

    public override void Reset()
    {
        _isActive = _action != null;
        // Nothing needs restoring unless a saved action exists and something changed.
        if (IsDirty && _action != null)
        {
            var matchingResource = ResourceModelList.FirstOrDefault(v => v.Value == _action.Data.AuxCommand?.SourceId);
            // Different resource: selecting it reloads commands, and OnCommandListChanged restores
            // the saved command and resets again.
            if (matchingResource.Value != (SelectedResourceModel.Value))
            {
                _isResetting = true;
                SelectedResourceModel = matchingResource;
            }
            else
            {
                // Same resource: the loaded list still applies, so the saved command is reselected
                // directly.
                SelectedCommand = CommandList?.FirstOrDefault(v => v.Value == _action.Data.AuxCommand.Command) ?? default;
            }
        }
        base.Reset();
    }

    public override void OnItemSelected()
    {
        _isActive = true;
        SetError(SelectedCommand.Key == null, false);
        // Reloads commands only if this selection differs from the current one.
        SelectedResourceModel = _action == null ? ResourceModelList.FirstOrDefault() : ResourceModelList.FirstOrDefault(v => v.Value == _action.Data.AuxCommand?.SourceId);
        base.OnItemSelected();
    }

    public override void Dispose()
    {
        _action = null;
        base.Dispose();
    }

    /// <summary>
    /// The resource's display name, not its Id.
    /// </summary>
    public override string SelectedData => SelectedResourceModel.Key;
}
