/*
 * Lists the server's procedures sorted by name and shows the selected one in ProcedureDetailsVm.
 * The details view shares the section's save and cancel commands and gets its duplicate command
 * from here. Add and duplicate append an unsaved item and select it. Save creates or updates
 * depending on whether the Id is empty, then reloads the whole list from the server and selects
 * the saved procedure. Delete asks for confirmation first and keeps the item in _itemToDelete
 * until the yes answer arrives.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Models;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Common.Extensions;

namespace Dravavik.Configuration.ViewModels.Resources.Procedures;

/// <summary>
/// The procedures section: the procedures of the server in a list, the selected one in
/// ProcedureDetailsVm; add, duplicate, delete and save go through IProcedureService.
/// </summary>
internal class ProceduresConfigVm : NavigationBaseVm<ProcedureItemVm>
{
    private readonly IProcedureService _procedureService;
    private ProcedureItemVm _itemToDelete;
    private ICommand _selectItemCommand;

    public ProceduresConfigVm(IProcedureService procedureService)
    {
        _procedureService = procedureService;
        DisplayName = "Procedures";
        IconKey = ConfigIconKeys.Procedures;
        SectionCategory = SectionCategory.Resources;
        Order = 7;
        DetailsVm = new ProcedureDetailsVm(procedureService)
        {
            SaveCommand = SaveCommand,
            CancelCommand = CancelCommand,
            DuplicateCommand = new DelegateCommand(ExecuteDuplicateCommand)
        };
        RegisterObject(DetailsVm, false);
    }

    public ProcedureDetailsVm DetailsVm { get; }

    public ICommand SelectItemCommand => _selectItemCommand ??= new DelegateCommand<ProcedureItemVm>(v => SelectedItem = v);

    public override async Task Handle(object metaInfo)
    {
        await Load();
        await _auditLogger.Log("ConfigProcedures", "Navigation", "Click", string.Format("Clicked to: {0}", "Procedures"));
    }

    private async Task Load(Guid? selectId = null)
    {
        ShowGlobalSpinner = true;
        // A null result is treated as no procedures. The old items are disposed before the list is
        // rebuilt.
        var procedures = await _procedureService.GetProcedures() ?? [];
        ItemsCollection.ForEach(v => v.Dispose());
        ItemsCollection.Clear();
        ItemsCollection.AddRange(procedures.OrderBy(v => v.Name).Select(NewItem));
        // Falls back to the first item when the Id is not found or none is given.
        SelectedItem = ItemsCollection.FirstOrDefault(v => v.Id == selectId) ?? ItemsCollection.FirstOrDefault();
        ResetChangeStatus();
        ShowGlobalSpinner = false;
    }

    /// <summary>
    /// Every item shares the section's remove and select commands, so both actions are handled
    /// here.
    /// </summary>
    private ProcedureItemVm NewItem(ResourceModel resourceModel) => new(resourceModel)
    {
        RemoveItemCommand = RemoveItemCommand,
        SelectItemCommand = SelectItemCommand
    };

    protected override void OnSelectedItemChanged()
    {
        // DetailsVm always gets a list: empty when nothing is selected, otherwise just the
        // selected item.
        DetailsVm.Load(SelectedItem == null ? [] : [SelectedItem]);
    }

    /// <summary>
    /// A new procedure has an empty Id until it is saved.
    /// </summary>
    protected override void ExecuteAddItemCommand()
    {
        AddUnsaved(new ResourceModel { Name = "New Procedure", Enabled = true });
    }

    private void ExecuteDuplicateCommand()
    {
        if (SelectedItem == null) return;
        var copy = SelectedItem.CloneResourceModel();
        // For example, "Door" becomes "Door - Copy"; the copy is then added unsaved, like a new
        // procedure.
        copy.Name = SelectedItem.Name + " - Copy";
        AddUnsaved(copy);
    }

    private void AddUnsaved(ResourceModel resourceModel)
    {
        var item = NewItem(resourceModel);
        item.InitiateData(resourceModel.Name);
        // The unsaved item goes at the end rather than in name order and stays there until a
        // reload rebuilds the list.
        ItemsCollection.Add(item);
        SelectedItem = item;
    }

    protected override void ExecuteRemoveItemCommand(INavigationalItem selected)
    {
        // Falls back to the selected item when the command passes none. The item is kept until the
        // confirmation dialog is answered.
        _itemToDelete = selected as ProcedureItemVm ?? SelectedItem;
        if (_itemToDelete == null) return;
        _confirmationDialogVm.Content = new AlertVm { Content = _itemToDelete.Name, OkContent = "Yes", CancelContent = "No" };
        ShowDialog(_confirmationDialogVm);
    }

    protected override async void ExecuteDialogYesCommand()
    {
        HideDialog(_confirmationDialogVm);
        var item = _itemToDelete;
        _itemToDelete = null;
        // An unsaved item (empty Id) is never sent to the service, and the reload from the server
        // drops it. A saved item is reloaded only after the service reports the delete as done.
        if (item.Id == Guid.Empty || await _procedureService.DeleteProcedures(item.Id))
        {
            await Load();
        }
    }

    public override async Task Save(bool suppressSpinner)
    {
        if (DetailsVm.ProcedureItemVm == null) return;
        ShowGlobalSpinner = !suppressSpinner;
        var procedure = DetailsVm.GetProcedure();
        // An empty Id means the procedure has not been saved yet, so it is created; otherwise it
        // is updated.
        var saved = procedure.Id == Guid.Empty
            ? await _procedureService.CreateProcedures(procedure)
            : await _procedureService.UpdateProcedures(procedure);
        ShowGlobalSpinner = false;
        if (saved != null)
        {
            await _auditLogger.Log("ConfigProcedures", "Modification", procedure.Id == Guid.Empty ? "Add" : "Update", procedure.Name);
            // Reloading selects the saved procedure by the Id the server returned and drops any
            // other unsaved items. A null result skips the reload and keeps the edits.
            await Load(saved.Id);
        }
    }

    public override void Reset(bool suppressSpinner)
    {
        // Reloads the details from the selected item, which drops edits. Unsaved items added to
        // the list stay in it.
        DetailsVm.Load(SelectedItem == null ? [] : [SelectedItem]);
        ResetChangeStatus();
    }
}
