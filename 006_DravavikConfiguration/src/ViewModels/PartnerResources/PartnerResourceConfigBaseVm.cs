/*
 * Common editing flow of the partner-resource sections. Handle asks the shared
 * PartnerResourceTreeVm to load this section's resource types; a SelectedItem change there raises
 * SelectedResource and calls LoadSelected, which copies the model's values into the editable
 * properties. IsChanged compares those properties with the selected model. Save patches the
 * server, copies the values back into the model, then calls the section's SaveSettings. Derived
 * sections override LoadSelected, SaveSettings, IsLicenseAllowed and CanHandle.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Dravavik.Common.Models;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.ViewModels.PartnerResources;

/// <summary>
/// Base of the partner-resource sections: the resources of its kinds in PartnerResourceTreeVm, the
/// selected one's name, description, enabled and visible flags edited and saved through
/// IPartnerResourcesService.PatchResource.
/// </summary>
public abstract class PartnerResourceConfigBaseVm : ConfigSectionBaseVm
{
    protected readonly IPartnerResourcesService _partnerResourcesService;
    private readonly ResourceType[] _resourceTypes;
    private readonly IDisposable _licenseSubscription;
    private string _name;
    private string _description;
    private bool _enabled;
    private bool _visible;

    protected PartnerResourceConfigBaseVm(IPartnerResourcesService partnerResourcesService, PartnerResourceTreeVm partnerResourceTreeVm, params ResourceType[] resourceTypes)
    {
        SectionCategory = SectionCategory.PartnerResources;
        _partnerResourcesService = partnerResourcesService;
        _resourceTypes = resourceTypes;
        PartnerResourceTreeVm = partnerResourceTreeVm;
        PartnerResourceTreeVm.PropertyChanged += PartnerResourceTreeVm_PropertyChanged;
        RegisterProp(nameof(Name), IsChanged);
        RegisterProp(nameof(Description), IsChanged);
        RegisterProp(nameof(Enabled), IsChanged);
        RegisterProp(nameof(Visible), IsChanged);
        // With no _authZService no subscription is made and IsLicensed is left as it is; otherwise
        // each authorization update re-reads IsLicenseAllowed, which a derived section can point
        // at another license.
        _licenseSubscription = _authZService?.AuthUpdateStream.Subscribe(_ => IsLicensed = IsLicenseAllowed);
    }

    public PartnerResourceTreeVm PartnerResourceTreeVm { get; }

    public ResourceModel SelectedResource => PartnerResourceTreeVm.SelectedItem;

    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }

    public string Description
    {
        get => _description;
        set => SetProperty(ref _description, value);
    }

    public bool Enabled
    {
        get => _enabled;
        set => SetProperty(ref _enabled, value);
    }

    public bool Visible
    {
        get => _visible;
        set => SetProperty(ref _visible, value);
    }

    protected virtual bool IsLicenseAllowed => _authZService.LicAllowPartnerIntegration;

    public override async Task Handle(object metaInfo)
    {
        // The navigation data is passed on when it is a Guid and as null otherwise.
        PartnerResourceTreeVm.LoadResources(_resourceTypes, metaInfo as Guid?);
        await _auditLogger.Log("ConfigPartnerResources", "Navigation", "Click", $"Clicked to: {DisplayName}");
    }

    private async void PartnerResourceTreeVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only SelectedItem changes matter; the tree's other notifications are ignored.
        if (e.PropertyName != nameof(PartnerResourceTreeVm.SelectedItem)) return;
        RaisePropertyChanged(nameof(SelectedResource));
        try
        {
            await LoadSelected();
        }
        catch (Exception)
        {
            // ignored
        }
    }

    /// <summary>
    /// Shows the selected resource's values; the sections load what else they edit.
    /// </summary>
    protected virtual Task LoadSelected()
    {
        // Dirty notifications are held off while the four values are filled in, and
        // ResetChangeStatus then makes the loaded values the clean state. With no selection the
        // fields become null and false.
        _suppressDirtyChanges = true;
        Name = SelectedResource?.Name;
        Description = SelectedResource?.Description;
        Enabled = SelectedResource?.Enabled ?? false;
        Visible = SelectedResource?.Visible ?? false;
        _suppressDirtyChanges = false;
        ResetChangeStatus();
        return Task.CompletedTask;
    }

    private bool IsChanged()
    {
        // False with no selection. Example: loaded Name "Gate", typed "Gate 2" gives true; typing
        // "Gate" back gives false again.
        return SelectedResource != null && (Name != SelectedResource.Name || Description != SelectedResource.Description
            || Enabled != SelectedResource.Enabled || Visible != SelectedResource.Visible);
    }

    public override async Task Save(bool suppressSpinner)
    {
        // The selection is read once so a selection change during the awaits cannot send the
        // values to another model.
        var resource = SelectedResource;
        if (resource == null) return;
        ShowGlobalSpinner = !suppressSpinner;
        try
        {
            // Unchanged base values skip the patch and count as saved, so a section that edited
            // only its own settings still reaches SaveSettings. The model is updated only after a
            // saved patch, which makes IsChanged false afterwards.
            var saved = !IsChanged() || await _partnerResourcesService.PatchResource(resource.Id, new PartnerResourcePayload
            {
                name = Name,
                description = Description,
                enabled = Enabled,
                visible = Visible
            });
            if (saved)
            {
                resource.Name = Name;
                resource.Description = Description;
                resource.Enabled = Enabled;
                resource.Visible = Visible;
            }
            // The change status is reset and the update logged only when both the patch and the
            // section's own save succeed; a failed SaveSettings leaves the change status as it
            // was.
            if (saved && await SaveSettings(resource))
            {
                ResetChangeStatus();
                await _auditLogger.Log("ConfigPartnerResources", "Modification", "Update", Name);
            }
        }
        finally
        {
            ShowGlobalSpinner = false;
        }
    }

    /// <summary>
    /// Saves what a section edits beside the resource's own values.
    /// </summary>
    protected virtual Task<bool> SaveSettings(ResourceModel resource) => Task.FromResult(true);

    public override async void Reset(bool suppressSpinner)
    {
        try
        {
            // The model holds the last saved values after a successful Save, so reloading from it
            // returns the fields to them.
            await LoadSelected();
        }
        catch (Exception)
        {
            // ignored
        }
    }

    public override void Dispose()
    {
        // Unhooked so the tree no longer calls into a disposed section.
        PartnerResourceTreeVm.PropertyChanged -= PartnerResourceTreeVm_PropertyChanged;
        _licenseSubscription?.Dispose();
        base.Dispose();
    }
}
