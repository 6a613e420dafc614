/*
 * Shows the saved views as a list sorted by name and loads the chosen one into ViewContainerVm,
 * which does the editing and saving. The list is rebuilt from the resource service's models on
 * every Load, and each row is built by ResourceFactory and given this section's remove and select
 * commands. The selected row is kept in _selected, which the ViewStream subscription reads so that
 * a reload selects the same view again. The container's save and cancel commands are this
 * section's own, so its buttons lead into Save and Reset here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;

namespace Dravavik.Configuration.ViewModels.Resources.Views;

/// <summary>
/// The views section: the saved views in a list and the selected one(s) in ViewContainerVm, which
/// edits and saves them; delete goes through IViewConfigService.
/// </summary>
internal class ViewsConfigVm : ConfigSectionBaseVm
{
    private readonly IResourceService _resourceService;
    private readonly IViewConfigService _viewConfigService;
    private List<ConfigViewResourceVm> _viewResourceVms = new();
    private ICommand _addNewResourceCommand;
    private DelegateCommand<ConfigViewResourceVm> _removeResourceCommand;
    private DelegateCommand<ConfigViewResourceVm> _selectItemCommand;
    /// <summary>
    /// The view last passed to Select, which may be a new view not yet in ViewResourceVms; it is
    /// null when nothing is shown.
    /// </summary>
    private ConfigViewResourceVm _selected;

    public ViewsConfigVm(IResourceService resourceService, IViewConfigService viewConfigService, ViewContainerVm viewContainerVm)
    {
        DisplayName = "Views";
        IconKey = ConfigIconKeys.Views;
        SectionCategory = SectionCategory.Resources;
        Order = 8;
        _resourceService = resourceService;
        _viewConfigService = viewConfigService;
        // These commands are handed over before Build, so the container is built with the
        // section's save and cancel already in place.
        viewContainerVm.SaveCommand = SaveCommand;
        viewContainerVm.CancelCommand = CancelCommand;
        viewContainerVm.Build();
        viewContainerVm.ResourceTreeGroupVm.LoadResources();
        ViewContainerVm = viewContainerVm;
        RegisterObject(ViewContainerVm, false);
        // The list follows the saved views (a created view comes back through this stream) and
        // selects again the view shown, which a save left empty; unsaved edits and a new view not
        // yet saved (no Id) are kept.
        resourceService.ViewStream.Stream.Where(_ => IsSelected && !IsDirty && _selected?.ResourceModel.Id != Guid.Empty)
            .Subscribe(_ => Application.Current?.Dispatcher?.InvokeAsync(() => Load(_selected?.ResourceModel.Id)));
    }

    public ViewContainerVm ViewContainerVm { get; }

    public List<ConfigViewResourceVm> ViewResourceVms
    {
        get => _viewResourceVms;
        private set => SetProperty(ref _viewResourceVms, value);
    }

    /// <summary>
    /// A new model has Id Guid.Empty and is only selected into the container, not added to
    /// ViewResourceVms; the empty Id is what marks it as unsaved in ExecuteRemoveCommand and in the
    /// stream filter.
    /// </summary>
    public ICommand AddNewResourceCommand => _addNewResourceCommand ??= new DelegateCommand(() =>
        Select(NewItem(new ResourceModel { ResourceType = ResourceType.View, Visible = true })));

    public DelegateCommand<ConfigViewResourceVm> RemoveResourceCommand => _removeResourceCommand ??= new DelegateCommand<ConfigViewResourceVm>(ExecuteRemoveCommand);

    public DelegateCommand<ConfigViewResourceVm> SelectItemCommand => _selectItemCommand ??= new DelegateCommand<ConfigViewResourceVm>(Select);

    public override async Task Handle(object metaInfo)
    {
        // Any metaInfo that is not a Guid becomes null, so Load falls back to the first view.
        Load(metaInfo as Guid?);
        await _auditLogger.Log("ConfigViews", "Navigation", "Click", string.Format("Clicked to: {0}", "Views"));
    }

    private void Load(Guid? selectId = null)
    {
        // The list is rebuilt from the current stream models rather than patched, so deleted or
        // renamed views show up without further bookkeeping.
        ViewResourceVms = _resourceService.ResourceStreamModels
            .Where(v => v.ResourceType == ResourceType.View)
            .OrderBy(v => v.Name)
            .Select(NewItem)
            .ToList();
        // If selectId is null or no longer in the list, the first view by name is shown; with no
        // views at all, Select(null) unloads the container.
        Select(ViewResourceVms.FirstOrDefault(v => v.ResourceModel.Id == selectId) ?? ViewResourceVms.FirstOrDefault());
    }

    private ConfigViewResourceVm NewItem(ResourceModel resourceModel)
    {
        // The cast holds only if the factory returns a ConfigViewResourceVm for a View model;
        // otherwise it throws InvalidCastException.
        var vm = (ConfigViewResourceVm)ResourceFactory.GetResourceVm(resourceModel);
        vm.RemoveItemCommand = RemoveResourceCommand;
        vm.SelectItemCommand = SelectItemCommand;
        return vm;
    }

    private void Select(ConfigViewResourceVm vm)
    {
        _selected = vm;
        if (vm == null)
        {
            ViewContainerVm.Unload();
            return;
        }

        ViewContainerVm.LoadModel(vm);
        // The change status is cleared after the view is loaded, so the page starts clean for that
        // view.
        ResetChangeStatus();
    }

    /// <summary>
    /// An unsaved view is only dropped from the editor; a saved one is deleted on the server.
    /// </summary>
    private async void ExecuteRemoveCommand(ConfigViewResourceVm vm)
    {
        if (vm == null) return;
        // The || short-circuits, so an unsaved view never reaches the server; a delete that
        // returns false leaves the list as it is, and a successful one reloads with the first view
        // selected.
        if (vm.ResourceModel.Id == Guid.Empty || await _viewConfigService.DeleteView(vm.ResourceModel.Id))
        {
            Load();
        }
    }

    public override async Task Save(bool suppressSpinner)
    {
        ShowGlobalSpinner = !suppressSpinner;
        // The spinner is hidden again whether the save worked or not.
        var success = await ViewContainerVm.Save();
        ShowGlobalSpinner = false;
        if (success)
        {
            // The state is cleared only on success; a failed save keeps the edits and the dirty
            // state, and the refreshed list arrives through ViewStream.
            ViewContainerVm.Reset();
            ResetChangeStatus();
        }
    }

    public override void Reset(bool suppressSpinner)
    {
        ViewContainerVm.Reset();
        // Load is called without an id here, so after a reset the first view is selected rather
        // than the one that was shown.
        Load();
    }
}
