/*
 * Keeps a sorted, filterable list of relay output resources and a details panel for whichever
 * items are selected, and sends edits and test states to the relay output service. The resource
 * stream caches the relay outputs and, while this section is selected, queues a reload on the UI
 * dispatcher that restores the previous selection. Item selection changes go through
 * ItemVm_PropertyChanged, which loads the selected items into DetailsVm. When there are unsaved
 * edits and a different single item is picked, it first shows the save dialog. The shared
 * _suppressChange flag lets the bulk IsSelected writes elsewhere in the class bypass that handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Prism.Commands;
using Prism.Navigation;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.UI;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.Services;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Dravavik.Common.Extensions;

namespace Dravavik.Configuration.ViewModels.Resources.RelayOutput
{
    /// <summary>
    /// Relay output section VM in config
    /// </summary>
    [SuppressMessage("ReSharper", "StyleCop.SA1401")]
    internal class RelayOutputConfigVm: ConfigSectionBaseVm
    {
        #region Private Fields
        /// <summary>
        /// Holds the two stream subscriptions made in the constructor, which are released in
        /// Dispose.
        /// </summary>
        private readonly CompositeDisposable _disposables = new();
        /// <summary>
        /// Each Load creates a new one, and it stays null until the first Load, so
        /// OnFilterTextChanged checks for null first.
        /// </summary>
        private CollectionViewVisitor<RelayOutputItemVm> _collectionViewVisitor;
        /// <summary>
        /// Latest relay output resources from ResourceStream, or null before the first emission;
        /// Load rebuilds the items only when this holds at least one entry.
        /// </summary>
        private List<ResourceModel> _resourceModels;

        /// <summary>
        /// Shared with the ItemsCollection property; ExecuteSingleSelectCommand and
        /// ItemVm_PropertyChanged read the field directly.
        /// </summary>
        protected ObservableCollection<RelayOutputItemVm> _itemsCollection = new ();
        private ICollectionView _itemsCollectionView;
        private readonly IRelayOutputService _relayOutputService;
        private ICommand          _clearFilterTextCommand;
        private string            _filterText = string.Empty;
        private DelegateCommand<RelayOutputItemVm> _singleSelectCommand;
        /// <summary>
        /// While true, ItemVm_PropertyChanged returns at once. Bulk selection writes set it around
        /// their loops, and the handler keeps it set while it runs, so its own IsSelected writes do
        /// not re-enter it.
        /// </summary>
        private bool              _suppressChange;
        private bool              _showGlobalSpinner;
        private ICommand          _navigateToDeviceCommand;
        private ICommand          _sortCommand;
        private bool              _selectAll;
        private ICommand          _testStateCommand;
        #endregion
        #region Relay Output Details
        /// <summary>
        /// Gets the details VM for Relay Output
        /// </summary>
        public RelayDetailsVm DetailsVm { get; }
        #endregion

        #region ctor
        /// <summary>
        /// Initializes an instance of <see cref="RelayOutputConfigVm"/> class
        /// </summary>
        public RelayOutputConfigVm(IResourceService resourceService, IRelayOutputService relayOutputService, IResourceNotificationService resourceNotificationService)
        {
            DisplayName = "Relay Output";
            IconKey = IconKeys.RelayOutput;
            SectionCategory = SectionCategory.Resources;
            Order = 5;
            _relayOutputService = relayOutputService;
            // The details panel gets the base Save and Cancel commands plus this class's navigate
            // and test commands, so its buttons run the code here.
            DetailsVm = new RelayDetailsVm(_relayOutputService, resourceNotificationService)
            {
                CancelCommand = CancelCommand,
                SaveCommand = SaveCommand,
                NavigateToDeviceCommand = this.NavigateToDeviceCommand,
                TestStateCommand = this.TestStateCommand,
            };
            // Null device entries are dropped before the list reaches the details panel.
            _disposables.Add(resourceService.DevicesStream.Subscribe(s => this.DetailsVm.DeviceList = s.Where(k => k != null).ToList()));
            _disposables.Add(resourceService.ResourceStream.Subscribe(s =>
            {
                // Only resources of type RelayOutput are cached. The cache is refreshed on every
                // emission, but the list is rebuilt only while the section is selected; otherwise
                // the next Handle uses the cache.
                _resourceModels = s.Where(v => v.ResourceType == ResourceType.RelayOutput).ToList();
                if (IsSelected)
                {
                    // Queues the reload on the UI dispatcher, where the bound collection is
                    // changed; if there is no Application or dispatcher, no reload happens.
                    Application.Current?.Dispatcher?.BeginInvoke(new System.Action(ReloadKeepingSelection));
                }
            }));
            Init();
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets the items collection view
        /// </summary>
        public ICollectionView ItemsCollectionView
        {
            get => _itemsCollectionView;
            set => SetProperty(ref _itemsCollectionView, value);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Handles navigation request.
        /// </summary>
        /// <param name="metaInfo">
        /// The information that defines how the request may be handled.
        /// </param>
        /// <returns><see cref="Task" />.</returns>
        public override async Task Handle(object metaInfo)
        {
            // Load is async void, but it fills ItemsCollection before its first await, so the
            // search below already sees the new items.
            if (this.IsSelected)
            {
                Load();
                // A Guid argument selects the matching item. Other items are cleared under
                // suppression so that only the final write reaches the handler and loads that item
                // into DetailsVm. If no item matches, the selection Load made stays.
                if (metaInfo is Guid scrollId)
                {
                    var itemToScroll = ItemsCollection.FirstOrDefault(item => item.ResourceModel.Id == scrollId);
                    if (itemToScroll is not null)
                    {
                        _suppressChange = true;
                        ItemsCollection.ToList().ForEach(vm => vm.IsSelected = false);
                        _suppressChange = false;
                        itemToScroll.IsSelected = true;
                    }
                }
            }

            //Audit logging
            await _auditLogger.Log("ConfigRelayOutput",
                       "Navigation",
                       "Click",
                       $"Clicked to: {nameof(ConfigTypeEnum.RelayOutput)}");
        }

        /// <summary>
        /// Defines whether to handle the navigation request.
        /// </summary>
        /// <param name="context">The config type to switch to.</param>
        /// <returns>True, view model can handle the navigation request.</returns>
        public override bool CanHandle(object context)
        {
            // Only the RelayOutput config type is routed to this section.
            return context is ConfigTypeEnum.RelayOutput;
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Loads related data
        /// </summary>
        private async void Load()
        {
            try
            {
                // A null or empty cache leaves the current items as they are, but the view below
                // is still rebuilt from them.
                if (_resourceModels?.Any() == true)
                {
                    // Each resource gets a new item view model that uses the shared single-select
                    // command and the selection handler; the list is ordered by Name.
                    var models = _resourceModels.Select(v =>
                    {
                        var vm = new RelayOutputItemVm
                        {
                            SingleSelectCommand = SingleSelectCommand
                        };
                        vm.Load(v);
                        vm.PropertyChanged += ItemVm_PropertyChanged;
                        return vm;
                    }).OrderBy(v => v.Name).ToList();
                    RegisterCollection(ItemsCollection, true);
                    // Disposing the old items unhooks their status-change handlers from the
                    // resource models before the collection is emptied.
                    ItemsCollection.ForEach(v => v.Dispose());
                    ItemsCollection.Clear();
                    if (models.Any())
                    {
                        ItemsCollection.AddRange(models);
                        // The first item is picked only when the details panel has no selection.
                        // This write is not suppressed, so the handler loads that item into
                        // DetailsVm.
                        if (!DetailsVm.SelectedItems.Any())
                        {
                            models.First().IsSelected = true;
                        }
                    }
                    RegisterCollection(ItemsCollection, false);
                }

                // The visitor gets a snapshot of the items and IsValid as its filter, sorts by
                // Name and marks matches. Its view then replaces ItemsCollectionView.
                _collectionViewVisitor = new CollectionViewVisitor<RelayOutputItemVm>(ItemsCollection.ToList(), IsValid);
                _collectionViewVisitor.ApplySorting(nameof(ResourceModel.Name));
                await _collectionViewVisitor.MarkAndApply();
                ItemsCollectionView = _collectionViewVisitor.CollectionView;
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Reloads the items and restores the previous selection
        /// </summary>
        private void ReloadKeepingSelection()
        {
            // Ids are captured before Load, because Load replaces every item view model.
            // Afterwards, each new item is selected only if its id was captured. For example,
            // captured {A} with new items A, B, C leaves only A selected. These writes are
            // suppressed, so DetailsVm is not reloaded.
            var selectedIds = DetailsVm?.SelectedItems?.Select(v => v.ResourceModel.Id).ToList();
            Load();
            _suppressChange = true;
            ItemsCollection.ToList().ForEach(v => v.IsSelected = selectedIds?.Contains(v.ResourceModel?.Id ?? Guid.Empty) ?? false);
            _suppressChange = false;
        }

        /// <summary>
        /// An empty filter lets every item through; otherwise the name must contain the text,
        /// ignoring case, so "relay" matches "Door Relay 1".
        /// </summary>
        private bool IsValid(RelayOutputItemVm vm)
        {
            return string.IsNullOrEmpty(this.FilterText)
                || vm.Name.Contains(this.FilterText, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Gets the clear filter text command.
        /// </summary>
        public ICommand ClearFilterTextCommand =>
            _clearFilterTextCommand ??= new DelegateCommand(this.ExecuteClearFilterTextCommand);

        private void ExecuteClearFilterTextCommand()
        {
            // This goes through the FilterText setter, so the view is re-marked with no filter.
            this.FilterText = string.Empty;
        }
        /// <summary>
        /// Gets the command for item single selection
        /// </summary>
        public DelegateCommand<RelayOutputItemVm> SingleSelectCommand =>
            _singleSelectCommand ??= new DelegateCommand<RelayOutputItemVm>(this.ExecuteSingleSelectCommand);
        /// <summary>
        /// Executes the single select command
        /// </summary>
        /// <param name="itemVm">The item view model</param>
        private void ExecuteSingleSelectCommand(RelayOutputItemVm itemVm)
        {
            // Clears every item under suppression, then makes one unsuppressed write so the
            // handler loads only this item.
            _suppressChange = true;
            _itemsCollection.ForEach(v => v.IsSelected = false);
            _suppressChange = false;
            itemVm.IsSelected = true;
        }
        /// <summary>
        /// Gets or sets the filter text.
        /// </summary>
        public string FilterText
        {
            get => _filterText;
            set => SetProperty(ref _filterText, value, this.OnFilterTextChanged);
        }

        /// <summary>
        /// Re-applies the visitor, whose IsValid reads the new FilterText; before the first Load
        /// there is nothing to re-apply.
        /// </summary>
        private async void OnFilterTextChanged()
        {
            try
            {
                if (_collectionViewVisitor != null)
                {
                    await _collectionViewVisitor.MarkAndApply();
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
        /// <summary>
        /// Saves data
        /// </summary>
        public override async Task Save(bool suppressSpinner)
        {
            // The spinner shows unless the caller suppresses it; ShowGlobalSpinner is set false
            // again at the end.
            ShowGlobalSpinner = !suppressSpinner;
            if (DetailsVm != null)
            {
                await AuditOnSave();
                // With several items selected, only Visible comes from the details panel; name,
                // description and encoder order are resent from each item's own model. Offline
                // items and items without a model are skipped. Patches run concurrently, and a
                // failed item does not stop the others.
                if (DetailsVm.AreMultipleSelected)
                {
                    await Task.WhenAll(DetailsVm.SelectedItems.Select(async v =>
                    {
                        try
                        {
                            if (v.ResourceModel?.IsOffline == false)
                            {
                                await _relayOutputService.PatchResourceModel(v.ResourceModel.Id, new ResourcePayloadModel
                                {
                                    EncoderOrder = v.ResourceModel.EncoderOrder,
                                    Description = v.ResourceModel.Description,
                                    Name = v.ResourceModel.Name,
                                    Visible = DetailsVm.IsVisible
                                });
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }));
                    ResetChangeStatus();
                    DetailsVm.ResetChangeStatus();
                }
                else if (!DetailsVm.IsOffline)
                {
                    // For one item, the resource patch and the relay settings put run
                    // concurrently. An offline item sends nothing, and its change status is not
                    // reset.
                    await Task.WhenAll(_relayOutputService.PatchResourceModel(DetailsVm.Id, DetailsVm.GetResourceModel()),
                                       _relayOutputService.PutRelayOutputSettings(DetailsVm.Id, DetailsVm.GetRelayOutputModel()));
                    ResetChangeStatus();
                    DetailsVm.ResetChangeStatus();
                }
            }
            ShowGlobalSpinner = false;
        }

        /// <summary>
        /// Audit logging on save
        /// </summary>
        private async Task AuditOnSave()
        {
            await _auditLogger.Log("ConfigRelayOutput",
                       "Modification",
                       "Update",
                       $"{nameof(ConfigTypeEnum.RelayOutput)} modified");
        }

        /// <summary>
        /// Resets data
        /// </summary>
        public override async void Reset(bool suppressSpinner)
        {
            // Change flags are cleared before the details are reloaded. Callers cannot await this
            // because it returns void.
            try
            {
                ShowGlobalSpinner = !suppressSpinner;
                ResetChangeStatus();
                DetailsVm.ResetChangeStatus();
                await DetailsVm.Reload();
                ShowGlobalSpinner = false;
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private async void ItemVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only IsSelected changes made outside suppression are handled.
                if (_suppressChange || e.PropertyName != nameof(RelayOutputItemVm.IsSelected))
                {
                    return;
                }

                // Stays set for the whole handler and is cleared at the end or in the catch, so
                // writes made here do not re-enter.
                _suppressChange = true;
                // Snapshot of the selection, taken before any dialog, so it reflects the click
                // being handled.
                var items = _itemsCollection.Where(v => v.IsSelected && v.ResourceModel != null).ToArray();
                if (sender is RelayOutputItemVm { ResourceModel: not null } vm)
                {
                    // The prompt appears only with unsaved changes, when the changed item became
                    // selected, the panel shows a single item, and that item is not the one shown.
                    if (this.IsDirty && sender is RelayOutputItemVm vm2 && vm2.IsSelected
                        && !DetailsVm.AreMultipleSelected && vm.ResourceModel.Id != DetailsVm.Id)
                    {
                        // The handler waits on _tcs: true saves, false resets, and null restores
                        // the previous selection.
                        this._tcs = new TaskCompletionSource<bool?>();
                        ShowDialog(this.SaveDialogVm);
                        var result = await this._tcs.Task;
                        this._tcs = null;
                        HideDialog(this.SaveDialogVm);
                        if (result != null)
                        {
                            if (result.Value)
                            {
                                await Save(true);
                            }
                            else
                            {
                                // Reset returns void, so it is not awaited before the details are
                                // loaded below.
                                Reset(true);
                            }

                            // After a save or a reset, the details panel shows the items captured
                            // before the dialog.
                            if (items.Any())
                            {
                                ResetChangeStatus();
                                DetailsVm.ResetChangeStatus();
                                RegisterObject(this.DetailsVm, true);
                                await DetailsVm.Load(items);
                                RegisterObject(this.DetailsVm, false);
                            }
                        }
                        else
                        {
                            // On cancel, the selection goes back to the items the details panel
                            // still shows; suppression is on, so this does not recurse.
                            ItemsCollection.ToList().ForEach(v => v.IsSelected = false);
                            DetailsVm.SelectedItems.ForEach(v => v.IsSelected = true);
                        }
                    }
                    else
                    {
                        // Deselecting the only selected item leaves nothing selected, so that item
                        // is selected again and at least one item stays selected on this path.
                        if (items.Any())
                        {
                            ResetChangeStatus();
                            DetailsVm.ResetChangeStatus();
                            RegisterObject(this.DetailsVm, true);
                            await DetailsVm.Load(items);
                            RegisterObject(this.DetailsVm, false);
                        }
                        else
                        {
                            vm.IsSelected = true;
                        }
                    }
                }
                _suppressChange = false;
            }
            catch (Exception)
            {
                _suppressChange = false;
            }
        }

        /// <summary>
        /// Gets or sets the items collection
        /// </summary>
        public ObservableCollection<RelayOutputItemVm> ItemsCollection
        {
            get => _itemsCollection;
            set => SetProperty(ref _itemsCollection, value);
        }

        /// <summary>
        /// Gets or sets the flag whether to show global spinner
        /// </summary>
        public bool ShowGlobalSpinner
        {
            get => _showGlobalSpinner;
            set => SetProperty(ref _showGlobalSpinner, value);
        }
        

        /// <summary>
        /// Gets the command to navigate to device section
        /// </summary>
        public ICommand NavigateToDeviceCommand =>
            _navigateToDeviceCommand ??= new DelegateCommand(this.ExecuteNavigateToDeviceCommand);

        /// <summary>
        /// Executes the navigate to device command.
        /// </summary>
        private void ExecuteNavigateToDeviceCommand()
        {
            // Goes to the device section for the device in the details panel, or Guid.Empty when
            // there is none.
            RunContext?.RequestNavigation(new NavigationParameters
            {
                { "id", DetailsVm?.DeviceId ?? Guid.Empty },
                { "configType", ConfigTypeEnum.CameraAndDevices }
            });
        }

        /// <summary>
        /// Gets the sort command.
        /// </summary>
        public ICommand SortCommand =>
            _sortCommand ??= new DelegateCommand(ExecuteSortCommand);

        private void ExecuteSortCommand()
        {
            _collectionViewVisitor.ApplySorting(nameof(ResourceModel.Name));
        }

        /// <summary>
        /// Gets the test state command.
        /// </summary>
        public ICommand TestStateCommand =>
            _testStateCommand ??= new DelegateCommand<RelayOutputStateModel>(ExecuteTestStateCommand);

        private void ExecuteTestStateCommand(RelayOutputStateModel stateModel)
        {
            // Each selected online item gets the state patch. The lambdas are async void, so they
            // are not awaited, and each item's failure is swallowed on its own.
            DetailsVm?.SelectedItems.ForEach(async v =>
            {
                try
                {
                    if (v.ResourceModel?.IsOffline == false)
                    {
                        await _relayOutputService.PatchRelayOutputState(v.ResourceModel.Id, stateModel);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Gets the flag whether all items are selected.
        /// </summary>
        public bool SelectAll
        {
            get => _selectAll;
            set => SetProperty(ref _selectAll, value, this.OnSelectAll);
        }

        /// <summary>
        /// The new SelectAll value is not used. If every item is selected, all are cleared;
        /// otherwise all are selected.
        /// </summary>
        private void OnSelectAll()
        {
            if (!ItemsCollection.Any())
            {
                return;
            }
            _suppressChange = true;
            var allSelected = ItemsCollection.ToList().TrueForAll(v => v.IsSelected);
            ItemsCollection.ToList().ForEach(v => v.IsSelected = !allSelected);
            _suppressChange = false;
            // Picks the item that drives the handler: the first one, or the last if the first is
            // already in the details panel. For example, with A, B, C unselected and A in details,
            // C is used.
            var item = ItemsCollection.FirstOrDefault();
            if (item != null && DetailsVm.SelectedItems.Any(v => v.ResourceModel.Id == item.ResourceModel.Id))
            {
                item = ItemsCollection.LastOrDefault();
            }

            if (item is { IsSelected: true })
            {
                // The writes above were suppressed, so the handler is called directly to load the
                // new selection.
                ItemVm_PropertyChanged(item, new PropertyChangedEventArgs(nameof(RelayOutputItemVm.IsSelected)));
            }
            else
            {
                // When everything was just cleared, selecting the first item unsuppressed loads it
                // alone into the details panel.
                ItemsCollection.First().IsSelected = true;
            }
        }
        /// <summary>
        /// Executes on logout
        /// </summary>
        protected override void OnLogout()
        {
            // Clears the spinner, details, registries and change flags before the base logout
            // runs.
            ShowGlobalSpinner = false;
            DetailsVm.Unload();
            ClearRegistries();
            ResetChangeStatus();
            base.OnLogout();
        }
        /// <summary>
        /// Releases resources.
        /// </summary>
        [SuppressMessage("ReSharper", "StyleCop.SA1201")]
        public override void Dispose()
        {
            // Item handlers are unhooked first; then the subscriptions and the details panel are
            // disposed before the base class.
            ItemsCollection.ToList().ForEach(v => v.PropertyChanged -= ItemVm_PropertyChanged);
            RegisterCollection(ItemsCollection, true);
            RegisterObject(DetailsVm, true);
            _disposables.Dispose();
            DetailsVm.Dispose();
            base.Dispose();
        }
        #endregion
    }
}
