/*
 * Shows the server's external partners as rows and keeps them in step with the resource service's
 * partner stream. After login, that stream rebuilds the whole list on the UI thread. Selecting a
 * row marks that row alone as selected and makes it the page's change-tracked object, so the
 * page's Save and Reset forward to the row's own commands. Adding puts a fresh NewPartnerVm into a
 * reused dialog; removing asks for confirmation and then only calls the server. The section counts
 * as licensed only while authorization allows partner integration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Partners;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.IntegrationPartners;

/// <summary>
/// The Integration Partners section: the server's external partners. The selected partner is
/// edited in its own row view model, which saves it and opens its resource picker; partners are
/// added through the NewPartnerVm dialog and removed after a confirmation.
/// </summary>
internal class PartnersConfigVm : NavigationBaseVm<PartnersItemVm>
{
    private readonly IPartnerService _partnerService;
    private readonly IResourceService _resourceService;
    private readonly INavigationService _navigationService;
    private readonly IAppConfigService _appConfigService;
    /// <summary>
    /// Holds the license and partner stream subscriptions; they are released in Dispose.
    /// </summary>
    private readonly CompositeDisposable _disposables = new();
    /// <summary>
    /// One dialog instance for the whole section; only its Content is replaced on each add.
    /// </summary>
    private readonly DialogVm _addPartnerDialog;
    /// <summary>
    /// The row chosen for removal, kept between the remove command and the confirmation's Yes.
    /// </summary>
    private PartnersItemVm _itemToDelete;
    private ICommand _selectPartnerCommand;

    public PartnersConfigVm(IPartnerService partnerService, IResourceService resourceService,
        INavigationService navigationService, IAppConfigService appConfigService)
    {
        _partnerService = partnerService;
        _resourceService = resourceService;
        _navigationService = navigationService;
        _appConfigService = appConfigService;

        DisplayName = "Integration Partners";
        IconKey = ConfigIconKeys.IntegrationPartners;
        SectionCategory = SectionCategory.NetworkDevices;
        Order = 4;

        // IsLicensed is re-evaluated each time the authorization stream emits.
        _disposables.Add(GetAuthZStream().Subscribe(_ => IsLicensed = _authZService.LicAllowPartnerIntegration));
        Init();
        _addPartnerDialog = new DialogVm
        {
            Margin = new Thickness(0, 100, 0, 0),
            Width = 450,
            Height = 500,
            ShowHeader = true,
            Header = "Integration Partner",
            OkCommand = new DelegateCommand(CreatePartner),
            CancelCommand = new DelegateCommand(() => HideDialog(_addPartnerDialog))
        };
    }

    /// <summary>
    /// Assigns IsSelected on every row so that at most one is marked; a null item clears all of
    /// them.
    /// </summary>
    public ICommand SelectPartnerCommand => _selectPartnerCommand ??= new DelegateCommand<PartnersItemVm>(item =>
    {
        foreach (var v in ItemsCollection)
            v.IsSelected = v == item;
        SelectedItem = item;
    });

    public override async Task Handle(object metaInfo)
    {
        await _auditLogger.Log("ConfigIntegrationPartners", "Navigation", "Click", "Clicked to: IntegrationPartners");
    }

    /// <summary>
    /// The selected partner saves itself; its Save and Cancel are the page's.
    /// </summary>
    public override Task Save(bool suppressSpinner)
    {
        // Only a row with unsaved edits is saved; otherwise nothing is sent.
        if (SelectedItem?.IsDirty == true)
            SelectedItem.SaveCommand.Execute(null);
        return Task.CompletedTask;
    }

    public override void Reset(bool suppressSpinner)
    {
        if (SelectedItem?.IsDirty == true)
            SelectedItem.CancelCommand.Execute(null);
    }

    public override void Dispose()
    {
        _disposables.Dispose();
        base.Dispose();
    }

    protected override void OnLogin()
    {
        // Each list the stream emits is rebuilt on the dispatcher, because the rows are bound to
        // the view.
        _disposables.Add(_resourceService.ExternalPartnersStream.Subscribe(v => this.RunOnDispatcher(() => Load(v))));
    }

    protected override void OnSelectionChange(PartnersItemVm item)
    {
        // The page's change tracking follows only the selected row; a null selection leaves the
        // page clean.
        ClearRegistries();
        RegisterObject(item);
        SetDirty(item?.IsDirty == true);
    }

    /// <summary>
    /// Rebuilds the rows and keeps the selected partner selected (the first one when it is gone).
    /// </summary>
    private void Load(List<ExternalPartner> partners)
    {
        // The id is taken before the rows are disposed. For example, with A and B shown and B
        // selected, a new list of A and C selects A; an empty list selects nothing.
        var selectedId = SelectedItem?.Id;
        foreach (var item in ItemsCollection)
            item.Dispose();
        ItemsCollection.Clear();

        foreach (var partner in partners ?? [])
        {
            var item = new PartnersItemVm(_partnerService, _navigationService, _appConfigService, _resourceService)
            {
                RemoveItemCommand = RemoveItemCommand
            };
            item.Load(partner);
            item.LoadCommand(SelectPartnerCommand);
            ItemsCollection.Add(item);
        }

        ItemCollectionView = CollectionViewSource.GetDefaultView(ItemsCollection);
        // The filter is a case-sensitive substring match; rows with a null name are always hidden,
        // and an empty filter shows every named row.
        ItemCollectionView.Filter = o => o is PartnersItemVm item && (item.Name?.Contains(FilterText ?? string.Empty) ?? false);
        SelectPartnerCommand.Execute(ItemsCollection.FirstOrDefault(v => v.Id == selectedId) ?? ItemsCollection.FirstOrDefault());
    }

    protected override void ExecuteAddItemCommand()
    {
        // A fresh form each time, so no earlier entries or error text carry over; it offers the
        // NVRs currently in NvrStreamModels.
        _addPartnerDialog.Content = new NewPartnerVm(_partnerService, _resourceService.NvrStreamModels);
        ShowDialog(_addPartnerDialog);
    }

    private async void CreatePartner()
    {
        try
        {
            // When Create returns false, the dialog stays open with the form's ErrorMessage shown;
            // the cast relies on ExecuteAddItemCommand having set the content.
            if (!await ((NewPartnerVm)_addPartnerDialog.Content).Create())
                return;
            HideDialog(_addPartnerDialog);
            await _auditLogger.Log("ConfigIntegrationPartners", "Modification", "Add", "IntegrationPartners modified");
        }
        catch (Exception)
        {
        }
    }

    protected override void ExecuteRemoveItemCommand(INavigationalItem selected)
    {
        // Falls back to the selected row when the passed item is not a partner row.
        _itemToDelete = selected as PartnersItemVm ?? SelectedItem;
        if (_itemToDelete == null)
            return;

        _confirmationDialogVm.Content = new AlertVm { Content = _localeService.GetLocaleString("_confirmDelete_"), OkContent = "Yes", CancelContent = "No" };
        ShowDialog(_confirmationDialogVm);
    }

    /// <summary>
    /// The row goes when the server's partner list comes back without it.
    /// </summary>
    protected override async void ExecuteDialogYesCommand()
    {
        HideDialog(_confirmationDialogVm);
        try
        {
            // The audit entry is written only when the server reports the delete succeeded.
            if (await _partnerService.DeleteExternalPartner(_itemToDelete.Id))
                await _auditLogger.Log("ConfigIntegrationPartners", "Modification", "Delete", "IntegrationPartners modified");
        }
        catch (Exception)
        {
        }
    }
}
