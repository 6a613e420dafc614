/*
 * Backs the detail panel for procedures picked from a list. Load takes the current selection and
 * hides the panel when it is empty. With several picked it shows only a shared enabled flag;
 * otherwise it copies one procedure's name, enabled flag, remarks and non-deleted actions into
 * editable state. After each load the loaded values are snapshotted through RegisterProp so later
 * edits can be compared with them. The action list can be reordered along two drag paths, grown
 * with uniquely named actions, and shrunk while more than one live action remains, and
 * GetProcedure and GetFilePath read the edited state back out.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.Common;
using GongSolutions.Wpf.DragDrop;

namespace Dravavik.Configuration.ViewModels.Resources.Procedures
{
    /// <summary>
    /// Implements the drag-and-drop library's drop target so actions can be reordered by dragging
    /// them inside the list.
    /// </summary>
    internal class ProcedureDetailsVm : ChangeNotifier, GongSolutions.Wpf.DragDrop.IDropTarget
    {
        private readonly IProcedureService _procedureService;

        private ProcedureItemVm _procedureItemVm;
        private bool _areMultipleSelected;
        private bool _showDetailSection;
        private string _name;

        private ICommand _addActionCommand;
        private ICommand _resourceDropCommand;
        private DelegateCommand<ActionItemVm> _removeActionCommand;

        private string _remarks = string.Empty;
        private ObservableCollection<ActionItemVm> _actionVms = new ObservableCollection<ActionItemVm>();
        /// <summary>
        /// Holds the set passed to the last non-empty Load and is emptied by Unload.
        /// </summary>
        internal List<ProcedureItemVm> SelectedItems { get; private set; } = new List<ProcedureItemVm>();

        internal ProcedureDetailsVm(IProcedureService procedureService)
        {
            _procedureService = procedureService;
            // Each instance gets its own Tag, which is copied onto every action it creates.
            Tag = Guid.NewGuid();
        }
        public ProcedureItemVm ProcedureItemVm
        {
            get => _procedureItemVm;
            set => SetProperty(ref _procedureItemVm, value);
        }

        public ObservableCollection<ActionItemVm> ProcedureActionVms
        {
            get => _actionVms;
            set => SetProperty(ref _actionVms, value);
        }

        public bool AreMultipleSelected
        {
            get => _areMultipleSelected;
            set => SetProperty(ref _areMultipleSelected, value);
        }

        public bool ShowDetailSection
        {
            get => _showDetailSection;
            set => SetProperty(ref _showDetailSection, value);
        }

        public void Load(params ProcedureItemVm[] procedureItemVms)
        {
            // Only an empty selection takes this early exit, so the previous actions and change
            // registrations are left as they were.
            if (procedureItemVms != null && !procedureItemVms.Any())
            {
                ShowDetailSection = false;
                ProcedureItemVm = null;
                return;
            }

            ShowDetailSection = true;

            // Registrations from the previous load are cleared before the action list is emptied
            // and refilled, and RegisterProp runs only at the end, so the snapshots it takes hold
            // the newly loaded values.
            ClearRegistry();
            ProcedureActionVms.Clear();
            SelectedItems = procedureItemVms.ToList();

            AreMultipleSelected = procedureItemVms.Length > 1;

            if (AreMultipleSelected)
            {
                ProcedureItemVm = null;
                // With several items there is no single name or action list. IsEnabled is true
                // only when every selected item is enabled, so two enabled items and one disabled
                // item give false.
                IsEnabled = !procedureItemVms.Any(item => !item.ResourceModel.Enabled);
            }
            else
            {
                ProcedureItemVm = procedureItemVms[0];
                Load(ProcedureItemVm);
            }
            RegisterProp();
        }

        /// <summary>
        /// Copies one procedure's fields into the panel and skips actions marked deleted in the
        /// model. A procedure without an action list gets one new action, which is always named
        /// action1 because the list was just cleared.
        /// </summary>
        private void Load(ProcedureItemVm itemVm)
        {
            Name = itemVm.ResourceModel.Name;
            IsEnabled = itemVm.ResourceModel.Enabled;
            Remarks = itemVm.ResourceModel.Remark;
            if (itemVm.ResourceModel.Actions != null)
            {
                var actions = itemVm.ResourceModel.Actions
                .Where(v => !v.IsDeleted)
                .Select(v =>
                    {
                        var actionVm = new ActionItemVm( _procedureService) { Tag = Tag };
                        actionVm.Load(v);
                        // Every action shares this panel's remove command, so its can-execute rule
                        // sees the whole list.
                        actionVm.RemoveActionCommand = RemoveActionCommand;
                        return actionVm;
                    })
                .ToList();

                ProcedureActionVms = new ObservableCollection<ActionItemVm>(actions);
            }
            else
            {
                var actionVm = new ActionItemVm(_procedureService) { Tag = Tag };
                actionVm.RemoveActionCommand = RemoveActionCommand;
                actionVm.InitData(GetUniqueName("action"));

                ProcedureActionVms.Add(actionVm);
            }
        }   

        /// <summary>
        /// Each predicate compares the current value with a copy captured here, so a property
        /// counts as changed only while it differs from its value at load time, and setting it back
        /// clears the change.
        /// </summary>
        private void RegisterProp()
        {
            var name = Name;
            RegisterProp(nameof(Name), () => Name != name);

            var enabled = IsEnabled;
            RegisterProp(nameof(IsEnabled), () => IsEnabled != enabled);

            var remarks = Remarks;
            RegisterProp(nameof(Remarks), () => Remarks != remarks);

            RegisterCollection(ProcedureActionVms, false);
        }

        private void ClearRegistry()
        {
            ResetChangeStatus();
            RegisterCollection(ProcedureActionVms, true);
            ClearRegistries();
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string Remarks
        {
            get => _remarks;
            set => SetProperty(ref _remarks, value);
        }

        public ICommand AddActionCommand
        {
            get => _addActionCommand ?? (_addActionCommand = new DelegateCommand(ExecuteAddActionCommand));
        }

        protected virtual void ExecuteAddActionCommand()
        {
            // The list is replaced only when null; otherwise the new action is appended at the
            // end.
            if(ProcedureActionVms == null)
            {
                ProcedureActionVms = new ObservableCollection<ActionItemVm>();
            }

            var actionVm = new ActionItemVm( _procedureService) { Tag = Tag };
            actionVm.RemoveActionCommand = RemoveActionCommand;
            actionVm.InitData(GetUniqueName("action"));

            ProcedureActionVms.Add(actionVm);
        }

        /// <summary>
        /// Tries suffixes from 1 upward and returns the first unused one: with action1 and action2
        /// present it returns action3, and with only action2 present it returns action1. Actions
        /// flagged deleted are still in the list, so their names count as taken.
        /// </summary>
        private string GetUniqueName(string name)
        {
            int suffix = 1;
            while (ProcedureActionVms.Any(v => v.Name == $"{name}{suffix}"))
                suffix++;

            return $"{name}{suffix}";
        }

        public void DragOver(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
        {
            // Only actions are accepted; for any other data the adorner and effects are left
            // unset.
            if (! (dropInfo.Data is ActionItemVm))
                return;
            dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Insert;
            dropInfo.Effects = System.Windows.DragDropEffects.Copy;
        }

        public void Drop(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
        {
            // For example, in [A, B, C], dropping A with InsertIndex 2 gives index 1; after
            // removal the list is [B, C], and inserting at 1 yields [B, A, C].
            var action = dropInfo.Data as ActionItemVm;

            // InsertIndex counts the action itself, so it moves one place less when it came from
            // above the drop point.
            var index = ProcedureActionVms.IndexOf(action) < dropInfo.InsertIndex ? dropInfo.InsertIndex - 1 : dropInfo.InsertIndex;
            ProcedureActionVms.Remove(action);
            ProcedureActionVms.Insert(index, action);
        }

        public ICommand ResourceDropCommand
        {
            get => _resourceDropCommand ??
                      (_resourceDropCommand = new DelegateCommand<DraggableResource>(ExecuteAddDropCommand, CanExecuteAddDropCommand));
        }
        /// <summary>
        /// The dragged action comes from the container wrapped by MonitoringResource, and the
        /// optional target action is the resource's own MetaInfo; dropping an action on itself
        /// changes nothing.
        /// </summary>
        private void ExecuteAddDropCommand(DraggableResource draggableResource)
        {
            if (!(draggableResource.MonitoringResource is GroupContainerVm containerVm) || !(containerVm.MetaInfo is ActionItemVm sourceItemVm))
            {
                return;
            }

            // Without a target action this is -1 and becomes 0 (front).
            var newLocationIndex = -1;
            if (draggableResource.MetaInfo is ActionItemVm actionItemVm)
            {
                if(actionItemVm == sourceItemVm)
                {
                    return;
                }
                newLocationIndex = ProcedureActionVms.IndexOf(actionItemVm);
            }

            ProcedureActionVms.Remove(sourceItemVm);

            // The index is taken before removal. It is only incremented while it still fits the
            // shortened list, or from -1, so Insert never gets an index outside 0 to Count.
            if (newLocationIndex < 0 || newLocationIndex + 1 < ProcedureActionVms.Count)
            {
                newLocationIndex++;
            }

            // For example, in [A, B, C], dropping C on A gives index 0, list [A, B], index 1 and
            // result [A, C, B]. Dropping A on C gives index 2 and list [B, C]; the index stays 2
            // and the result is [B, C, A].
            ProcedureActionVms.Insert(newLocationIndex, sourceItemVm);
        }

        private static bool CanExecuteAddDropCommand(DraggableResource draggableResource)
        {
            return draggableResource.MonitoringResource is GroupContainerVm containerVm &&
                   containerVm.MetaInfo is ActionItemVm;
        }

        public DelegateCommand<ActionItemVm> RemoveActionCommand
        {
            // ObservesProperty re-evaluates can-execute when Count changes, but a soft delete
            // leaves Count unchanged, hence the explicit raise in the execute method.
            get => _removeActionCommand ?? (_removeActionCommand = new DelegateCommand<ActionItemVm>(ExecuteRemoveActionCommand, CanExecuteRemoveCommand)
                .ObservesProperty(() => ProcedureActionVms.Count));
        }

        private bool CanExecuteRemoveCommand(ActionItemVm vm)
        {
            // Counts only actions not flagged deleted, so the last live action can't be removed.
            return ProcedureActionVms.Count(item => !item.IsDeleted) > 1;
        }

        private void ExecuteRemoveActionCommand(ActionItemVm actionItemVm)
        {
            // An empty Id marks an action that was never stored, so it is simply dropped from the
            // list. A stored action stays in the list flagged as deleted, so GetProcedure still
            // includes it with that flag set.
            if (actionItemVm.Id == Guid.Empty)
            {
               ProcedureActionVms.Remove(actionItemVm);
            }
            else
            {
                actionItemVm.IsDeleted = true;
            }
            RemoveActionCommand.RaiseCanExecuteChanged();
        }

        public ICommand DuplicateCommand { get; set; }
        public ICommand SaveCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        public string[] GetFilePath()
        {
            // Yields one entry per attachment-allowed action, holding the path of its first
            // document, or null when it has none.
            return ProcedureActionVms.Where(item => item.IsAttachmentAllowed)
                ?.Select(item => item.DocVms?.FirstOrDefault()?.FilePath)
                ?.ToArray();
        }

        /// <summary>
        /// The actions include those flagged deleted, since they remain in the list, and a null
        /// Remarks is stored as an empty string.
        /// </summary>
        public ProcedureModel GetProcedure()
        {
            return new ProcedureModel
            {
                Id = ProcedureItemVm.Id,
                Name = Name,
                Remark = Remarks ?? string.Empty,
                Enabled = IsEnabled,
                Actions = ProcedureActionVms?.Select(v => v.GetAction()).ToList()
            };
        }

        internal void Unload()
        {
            // Only the selection is cleared; fields, actions and registrations keep their last
            // values.
            SelectedItems.Clear();
        }
    }
}
