/*
 * Loads and saves the set of resources tied to one integration partner. LoadResources must run
 * first: it records the partner id and uses the partner type text to choose one of two paths. It
 * then fills the matching tree with the partner's current selection already checked. On the access
 * control path, the controller's rows and the ids already stored for the partner are kept in
 * fields, so Save sends only the differences. On the other path, Save sends the full list of
 * checked ids. Save ends by executing CancelCommand, whether or not the service calls succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.Resources;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.IntegrationPartners;

/// <summary>
/// The resource picker of an integration partner. An access control partner picks the doors,
/// inputs, outputs and action plans its controller reports (VaxTreeVm); the other partners pick the
/// system's resources related to them (ResourceTreeVm). Save sends the choice back and closes.
/// </summary>
internal class PartnerResourcesVm : LocaleVm
{
    private readonly IPartnerService _partnerService;
    private readonly IResourceService _resourceService;
    /// <summary>
    /// Set by LoadResources and used by Save; it is Guid.Empty until a load has run.
    /// </summary>
    private Guid _partnerId;
    /// <summary>
    /// Rows rebuilt on each access control load; Save compares their IsSelected against
    /// _loadedVaxIds to find what changed.
    /// </summary>
    private List<ResourceItem> _vaxItems = [];
    /// <summary>
    /// Ids stored for the partner when the picker loaded; this is the baseline for Save's
    /// add/delete diff.
    /// </summary>
    private HashSet<string> _loadedVaxIds = [];
    /// <summary>
    /// The related-resources tree is built from ResourceStreamModels once per instance; later loads
    /// only change its checks.
    /// </summary>
    private bool _isTreeLoaded;
    private bool _isSelectionModified;
    private ICommand _saveCommand;

    public PartnerResourcesVm(IPartnerService partnerService, IResourceService resourceService)
    {
        _partnerService = partnerService;
        _resourceService = resourceService;
    }

    /// <summary>
    /// Passed to GetAccessControlVaxResources, so it must be set before LoadResources on the access
    /// control path.
    /// </summary>
    public PartnerModel PartnerModel { get; set; }

    public bool IsVax { get; private set; }

    public bool IsSelectionModified
    {
        get => _isSelectionModified;
        set => SetProperty(ref _isSelectionModified, value);
    }

    public VaxTreeVm VaxTreeVm { get; private set; }

    public IntPartnerResourceTreeVm ResourceTreeVm { get; private set; }

    public ICommand CancelCommand { get; set; }

    public ICommand SaveCommand => _saveCommand ??= new DelegateCommand(Save);

    public async Task LoadResources(string partnerType, string partnerName, Guid partnerId)
    {
        _partnerId = partnerId;
        // Exact, case-sensitive comparison: any other type text takes the related-resources path.
        IsVax = partnerType == "Access Control";
        RaisePropertyChanged(nameof(IsVax));

        if (IsVax)
        {
            var resources = await _partnerService.GetAccessControlVaxResources(PartnerModel, partnerId);
            // A null answer counts as no stored resources; duplicate ids collapse in the set.
            _loadedVaxIds = (await _partnerService.GetPartnerResources(partnerId) ?? []).ToHashSet();
            _vaxItems = ToResourceItems(resources);
            // Rows start checked when their id was stored, for example stored {"5"} with rows "5"
            // and "7" checks only "5".
            _vaxItems.ForEach(v => v.IsSelected = _loadedVaxIds.Contains(v.ResourceId));
            // Created on the first access control load and reused; its selection command is what
            // flags the picker as modified.
            VaxTreeVm ??= new VaxTreeVm { SelectionChangeCommand = new DelegateCommand(() => IsSelectionModified = true) };
            VaxTreeVm.LoadVaxResource(_vaxItems);
            RaisePropertyChanged(nameof(VaxTreeVm));
        }
        else
        {
            if (!_isTreeLoaded)
            {
                ResourceTreeVm = Resolve<IntPartnerResourceTreeVm>();
                ResourceTreeVm.LoadPartnerResources(_resourceService.ResourceStreamModels);
                RaisePropertyChanged(nameof(ResourceTreeVm));
                _isTreeLoaded = true;
            }

            // Ids that do not parse as Guids are passed on as Guid.Empty rather than dropped.
            var related = await _partnerService.GetRelatedResources(partnerId) ?? [];
            ResourceTreeVm.SelectItems(related.Select(v => Guid.TryParse(v, out var id) ? id : Guid.Empty).ToList());
        }

        // Cleared after the trees are filled, so the picker starts unmodified even if filling them
        // raised the selection command.
        IsSelectionModified = false;
    }

    /// <summary>
    /// The controller's resources as picker rows; doors and action plans carry the source types
    /// (Door 10003, ActionPlan 10004) that VaxTreeVm groups by.
    /// </summary>
    private static List<ResourceItem> ToResourceItems(VAXPartnerResources resources)
    {
        var items = new List<ResourceItem>();
        // A door with a null Id gets a null ResourceId; a null list from the service adds nothing.
        items.AddRange(resources?.VaxDoor?.Select(v => NewItem(v.Id?.ToString(), v.Name, SourceType.Door, v)) ?? []);
        items.AddRange(resources?.VaxInput?.Select(v => NewItem(v.Id, v.Name, SourceType.DigitalInput, v)) ?? []);
        items.AddRange(resources?.VaxOutput?.Select(v => NewItem(v.Id, v.Name, SourceType.RelayOutput, v)) ?? []);
        items.AddRange(resources?.VaxActionPlan?.Select(v => NewItem(v.Id.ToString(), v.Name, SourceType.ActionPlan, v)) ?? []);
        return items;
    }

    /// <summary>
    /// SummaryText carries the source model as JSON; Save sends it back as ExtraData.
    /// </summary>
    private static ResourceItem NewItem(string id, string name, SourceType sourceType, object model) =>
        new() { ResourceId = id, Name = name, SourceType = sourceType, SummaryText = JsonConvert.SerializeObject(model) };

    /// <summary>
    /// An access control partner gets the changed resources only: a newly checked one is added, an
    /// unchecked one that was loaded checked is deleted (the resource's own data as ExtraData).
    /// </summary>
    private async void Save()
    {
        try
        {
            ShowProgressSpinner();
            if (IsVax)
            {
                // Only rows whose check differs from the load are sent. For example, loaded {A}
                // with A now unchecked and B checked gives A as Delete and B as Add. Ids that are
                // not Guids go out as Guid.Empty, with name and ExtraData alongside.
                var changes = _vaxItems.Where(v => v.IsSelected != _loadedVaxIds.Contains(v.ResourceId))
                    .Select(v => new PartnerResource
                    {
                        ResourceID = Guid.TryParse(v.ResourceId, out var id) ? id : Guid.Empty,
                        ResourceName = v.Name,
                        ExtraData = v.SummaryText,
                        ResourceOperationType = v.IsSelected ? ResourceOperationType.Add : ResourceOperationType.Delete
                    }).ToList();
                await _partnerService.UpdatePartnerResources(changes, _partnerId);
            }
            else
            {
                // The full current selection, not a diff; with no tree built, an empty list is
                // sent.
                var ids = ResourceTreeVm?.GetSelectedItemList() ?? [];
                await _partnerService.UpdateRelatedResources(ids.Select(v => v.ToString()).ToList(), _partnerId);
            }
        }
        catch (Exception)
        {
        }
        finally
        {
            HideProgressSpinner();
            // Runs after success or failure alike, so the picker always closes through the owner's
            // cancel command.
            CancelCommand?.Execute(null);
        }
    }
}
