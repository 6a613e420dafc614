/*
 * Edits one tour (an ordered list of views, each shown for a dwell time) or the visibility of
 * several selected tours at once, and previews it in a read-only ViewContainerVm. LoadModel picks
 * the single or multi path, fills the fields and item list, then calls RegisterProp to take the
 * baseline for change tracking. RunTour cycles the preview through the items on a background task
 * until StopTour cancels it. Every edit path (selecting, dragging, reloading, disposing) calls
 * StopTour first. Save creates or updates tours through ITourConfigService, writes an audit entry
 * and re-baselines tracking when it succeeds.
 */
#nullable enable
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.Resources.Views;
using GongSolutions.Wpf.DragDrop;
using Dravavik.Common;

namespace Dravavik.Configuration.ViewModels.Resources.Tours
{
    /// <summary>
    /// Serves as the GongSolutions drop target for the item list: dropped views become new items
    /// and dropped items are reordered.
    /// </summary>
    public class TourContainerVm : ChangeNotifier, IDropTarget
    {
        private readonly IAuditLogger _auditLogger;
        private readonly ISystemLogger _logger;
        private readonly IResourceService _resourceService;
        private readonly ITourConfigService _tourConfigService;
        /// <summary>
        /// Non-null only while a tour run is active; RunTour returns early when it is set, so at
        /// most one run loop starts at a time.
        /// </summary>
        private CancellationTokenSource? _cancellationTokenSource;
        /// <summary>
        /// The tour being edited when exactly one is selected; GetModel and RegisterProp read its
        /// Id.
        /// </summary>
        private ConfigTourResourceVm? _configTourResourceVm;
        /// <summary>
        /// The selected tours when more than one is loaded; Save writes each of them back with only
        /// the shared visibility changed.
        /// </summary>
        private ConfigTourResourceVm?[]? _configTourResourceVms;
        private bool _isLoaded = true;
        /// <summary>
        /// Shared by RunTour's background loop, which advances it, and StopTour, which disposes it
        /// and sets it to null.
        /// </summary>
        private IEnumerator<TourItemVm?>? _tourIterator;

        public TourContainerVm(IResourceService resourceService,
            ITourConfigService tourConfigService,
            ILoggerFactory loggerFactory,
            ViewContainerVm viewContainerVm)
        {
            _resourceService = resourceService;
            _tourConfigService = tourConfigService;
            _logger = loggerFactory.GetSystemLogger(Modules.ConfigModule);
            _auditLogger = loggerFactory.GetAuditLogger(LoggerCategory.ConfigLogger);
            // The preview only displays views, so it is made read-only and built once before it is
            // stored.
            viewContainerVm.IsReadOnly = true;
            viewContainerVm.Build();
            ViewContainerVm = viewContainerVm;
            // Turns on error tracking so the empty-list error set through SetError takes effect.
            TrackErrors = true;
        }

        public bool IsLoaded
        {
            get => _isLoaded;
            set => SetProperty(ref _isLoaded, value);
        }

        public bool ShowGlobalSpinner
        {
            get => _showGlobalSpinner;
            set => SetProperty(ref _showGlobalSpinner, value);
        }

        public bool AllowConfiguration
        {
            get => _allowConfig;
            set => SetProperty(ref _allowConfig, value);
        }

        /// <summary>
        /// Adds the view at index 0, the default of ExecuteAddViewCommand, so a command-added item
        /// goes to the top of the list.
        /// </summary>
        public ICommand AddViewCommand => _addViewCommand ?? (_addViewCommand = new DelegateCommand<ConfigViewResourceVm>((v) =>
        {
            ExecuteAddViewCommand(v);
        }));

        public ICommand CancelCommand { get; set; }

        public bool IsMultipleSelected
        {
            get => _isMultiSelected;
            set => SetProperty(ref _isMultiSelected, value);
        }

        public bool IsMultiVisible
        {
            get => _isMultiVisible;
            set => SetProperty(ref _isMultiVisible, value);
        }

        public bool IsTourRunning
        {
            get => _isTourRunning;
            set => SetProperty(ref _isTourRunning, value);
        }

        public ICommand RemoveTourItemCommand => _removeTourItemCommand ?? (_removeTourItemCommand = new DelegateCommand<TourItemVm>(ExecuteRemoveTourItemCommand));

        /// <summary>
        /// The parameter is compared with bool.TrueString: "True" starts the run and any other
        /// string stops it.
        /// </summary>
        public ICommand RunTourCommand => _runTourCommand ?? (_runTourCommand = new DelegateCommand<string>(ExecuteRunTourCommand));

        public ICommand SaveCommand { get; set; }

        public override void Dispose()
        {
            // Cancels a running tour before the base class is disposed.
            StopTour();
            base.Dispose();
        }

        public void DragOver(IDropInfo dropInfo)
        {
            // Accepts only views, which are copied in as new items, and existing items, which are
            // moved.
            if (dropInfo.Data is ConfigViewResourceVm _ || dropInfo.Data is TourItemVm _)
            {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                dropInfo.Effects = DragDropEffects.Copy;
            }
        }

        public void Drop(IDropInfo dropInfo)
        {
            if (dropInfo.Data is ConfigViewResourceVm v)
            {
                ExecuteAddViewCommand(v, dropInfo.InsertIndex);
            }
            else if (dropInfo.Data is TourItemVm i)
            {
                // Stops the run first, so the background loop is not walking the collection while
                // it is reordered.
                StopTour();
                // Worked example: moving the item at index 1 to InsertIndex 4 removes it, which
                // shifts the later items up, so it is reinserted at 3. Moving the item at index 3
                // to InsertIndex 1 inserts it at 1 unchanged.
                var oldIndex = TourItemVms.IndexOf(i);
                TourItemVms.Remove(i);
                // Moves the item to the drop position, shifted by one when it came from above. The
                // index is clamped to 0 so that dropping at the top stays in range.
                var index = oldIndex >= 0 && oldIndex < dropInfo.InsertIndex ? dropInfo.InsertIndex - 1 : dropInfo.InsertIndex;
                TourItemVms.Insert(index < 0 ? 0 : index, i);
                SetDirty(true);
            }
        }

        /// <summary>
        /// Builds the save model for a single tour; each item's Order is its current position in
        /// the list, so drag reordering is saved as-is.
        /// </summary>
        private TourUpdateModel GetModel()
        {
            var tourItems = TourItemVms.Select((v, i) =>
            {
                var item = v.GetModel();
                item.Order = i;
                return item;
            }).ToList();

            return new TourUpdateModel
            {
                Name = Name,
                Visible = !IsHidden,
                Description = Description,
                ShortcutNumber = NumericId.Trim().Replace("-", ""),
                Id = _configTourResourceVm.Id,
                TourItems = tourItems
            };
        }

        /// <summary>
        /// Always unloads first. On null or an empty array it leaves IsLoaded false, because Unload
        /// cleared it and the early return skips setting it again.
        /// </summary>
        public void LoadModel(params ConfigTourResourceVm?[] configTourResourceVms)
        {
            Unload();
            if (configTourResourceVms is not { Length: > 0 })
            {
                IsMultipleSelected = false;
                return;
            }
            // With more than one tour, only the shared visibility can be edited; with one, the
            // first element is edited in full.
            IsMultipleSelected = configTourResourceVms.Length > 1;
            if (IsMultipleSelected)
            {
                _configTourResourceVms = null;
                _configTourResourceVms = configTourResourceVms;
                HandleMultiSelection();
            }
            else
            {
                _configTourResourceVms = null;
                _configTourResourceVm = configTourResourceVms[0];
                HandleSingleSelection(_configTourResourceVm);
            }
            IsLoaded = true;
        }

        public void Reset()
        {
            Unload();
            ResetChangeStatus();
            SetDirty(false);
        }

        /// <summary>
        /// Repeats forever, wrapping back to the first item after the last, until StopTour cancels
        /// the token; the loop ends early only when Current is null, as with an empty list.
        /// </summary>
        public void RunTour()
        {
            if (_cancellationTokenSource is not null)
            {
                return;
            }

            _cancellationTokenSource = new CancellationTokenSource();
            // Keeps its own reference to the source, because StopTour sets the field to null while
            // the task is still running.
            var cts = _cancellationTokenSource;
            _tourIterator = TourItemVms.GetEnumerator();
            _tourIterator.MoveNext();
            Task.Run(async () =>
            {
                while (_tourIterator.Current is not null)
                {
                    try
                    {
                        var tourItemVm = _tourIterator.Current;
                        var configViewResourceVm = tourItemVm.ConfigViewResourceVm;
                        if (configViewResourceVm is not null)
                        {
                            // Each item waits for its dwell time in seconds plus a load buffer.
                            // Example: dwell 5 on a view with one video and two other resources
                            // gives 5000 + 350 + 150 + 150 = 5650 ms.
                            int buffer = GetViewResourceList(configViewResourceVm.ResourceModel);
                            ViewContainerVm.LoadModel(configViewResourceVm);
                            await Task.Delay((tourItemVm.DwellTime * 1000) + buffer, cts.Token);
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Error("Error occurred in Config Tour...", e);
                    }

                    if (cts.Token.IsCancellationRequested)
                    {
                        break;
                    }

                    // Once the enumerator moves past the last item, Current is null, so a fresh
                    // enumerator restarts the tour from the first item.
                    _tourIterator.MoveNext();
                    if (_tourIterator.Current is null)
                    {
                        _tourIterator = TourItemVms.GetEnumerator();
                        _tourIterator.MoveNext();
                    }
                }
            }, cts.Token);
        }

        /// <summary>
        /// Returns true if the write succeeded; in multi mode, true if at least one tour updated.
        /// Tracking is re-baselined only on success.
        /// </summary>
        public async Task<bool> Save()
        {
            bool success = false;
            if (IsMultipleSelected)
            {
                foreach (var configTourResourceVm in _configTourResourceVms!)
                {
                    // Copies each selected tour's stored name, description, shortcut and items
                    // unchanged; only Visible comes from the shared IsMultiVisible checkbox.
                    var model = new TourUpdateModel
                    {
                        Name = configTourResourceVm!.Name,
                        Visible = IsMultiVisible,
                        Description = configTourResourceVm.ResourceModel.Description,
                        ShortcutNumber = $"{configTourResourceVm.ResourceModel.ShortcutNumber}",
                        Id = configTourResourceVm.Id,
                        TourItems = new(configTourResourceVm.ResourceModel.TourItems?.Select((v, i) =>
                        {
                            return new TourItem
                            {
                                DwellTime = v.DwellTime,
                                Order = i,
                                ViewId = v.ViewId
                            };
                        }).ToList() ?? new List<TourItem>())
                    };
                    // The results are OR-ed together, so a single successful update counts the
                    // whole save as a success and writes one audit entry.
                    success |= await _tourConfigService.UpdateTour(model);
                }
                if (success)
                {
                    await AuditOnSave(false);
                }
            }
            else
            {
                var model = GetModel();
                // A tour with the empty GUID as its Id has never been saved, so it is created
                // instead of updated.
                if (model.Id == Guid.Empty.ToString())
                {
                    var added = await _tourConfigService.CreateTour(model);
                    if (added is not null)
                    {
                        success = true;
                        // Stores the server-assigned Id, so the next save updates the tour and
                        // RegisterProp treats it as an existing tour.
                        _configTourResourceVm!.ResourceModel.Id = added.Id;
                        await AuditOnSave(true);
                    }
                }
                else
                {
                    success = await _tourConfigService.UpdateTour(model);
                    if (success)
                    {
                        await AuditOnSave(false);
                    }
                }
            }
            if (success)
            {
                RegisterProp();
            }
            return success;
        }

        /// <summary>
        /// Writes one audit entry per save: an Add entry that names the new tour, or a generic
        /// Update entry for one or more tours.
        /// </summary>
        private async Task AuditOnSave(bool isAdded)
        {
            if (isAdded)
            {
                await _auditLogger.Log("ConfigTours", "Modification", "Add", $"New Tour : '{Name}' added");
            }
            else
            {
                await _auditLogger.Log("ConfigTours", "Modification", "Update", "Tour(s) modified");
            }
        }

        /// <summary>
        /// Safe to call when nothing is running; clearing the token source lets RunTour start again
        /// later.
        /// </summary>
        public void StopTour()
        {
            _tourIterator?.Dispose();
            _tourIterator = null;
            IsTourRunning = false;
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = null;
        }

        /// <summary>
        /// Stops the run, clears the preview, and resets and disposes every item. The collection
        /// itself and its handler are left attached until the next load replaces it.
        /// </summary>
        public void Unload()
        {
            StopTour();
            ViewContainerVm?.Unload();

            if (TourItemVms is not null)
            {
                RegisterCollection(TourItemVms, true);
                foreach (var item in TourItemVms)
                {
                    item.ResetChangeStatus();
                    item.Dispose();
                }
            }
            IsLoaded = false;
        }

        public DelegateCommand<TourItemVm> SelectItemCommand => _selectItemCommand ?? (_selectItemCommand = new DelegateCommand<TourItemVm>(ExecuteSelectItemCommand));

        public TourItemVm? SelectedTourItemVm
        {
            get => _selectedTourItemVm;
            set => SetProperty(ref _selectedTourItemVm, value);
        }

        public ObservableCollection<TourItemVm>? TourItemVms
        {
            get => _tourItemVms;
            // Whenever the list is replaced, a non-null empty list is flagged as an error, since a
            // tour needs at least one item.
            set => SetProperty(ref _tourItemVms, value, () => SetError(TourItemVms is not null && !TourItemVms.Any(), false));
        }

        public ViewContainerVm ViewContainerVm { get; set; }

        /// <summary>
        /// New items start with a dwell time of 5, which RunTour treats as seconds. The new item is
        /// selected, which also loads it into the preview.
        /// </summary>
        private void ExecuteAddViewCommand(ConfigViewResourceVm viewResourceVm, int index = 0)
        {
            var model = new TourItem
            {
                DwellTime = 5,
                ViewId = viewResourceVm.ResourceModel.Id
            };
            // Each item gets the container's remove and select commands, so its own buttons act on
            // this list.
            var vm = new TourItemVm(_resourceService.ResourceStreamModels) { RemoveCommand = RemoveTourItemCommand, SelectItemCommand = SelectItemCommand };
            vm.LoadModel(model);
            TourItemVms.Insert(index, vm);

            ExecuteSelectItemCommand(TourItemVms[index]);
        }

        /// <summary>
        /// After removal the first remaining item is selected; if none remain,
        /// ExecuteSelectItemCommand unloads the preview.
        /// </summary>
        private void ExecuteRemoveTourItemCommand(TourItemVm tourItemVm)
        {
            TourItemVms.Remove(tourItemVm);
            ExecuteSelectItemCommand(TourItemVms.FirstOrDefault());
        }

        private void ExecuteRunTourCommand(string actionType)
        {
            // A tour with no items cannot be started, and IsTourRunning keeps its old value.
            if (TourItemVms.Count is 0)
            {
                return;
            }
            IsTourRunning = actionType == bool.TrueString;

            if (IsTourRunning)
            {
                RunTour();
            }
            else
            {
                StopTour();
            }
        }

        /// <summary>
        /// Selecting always stops a running tour and marks only the given item as selected. Null
        /// leaves SelectedTourItemVm unchanged but clears the preview.
        /// </summary>
        private void ExecuteSelectItemCommand(TourItemVm? vm)
        {
            // Recorded before StopTour clears the token source, so reselecting the current item
            // after a run still reloads the preview.
            var wasRunning = _cancellationTokenSource is not null;
            StopTour();
            foreach (var item in TourItemVms)
            {
                item.IsSelected = false;
            }
            if (vm is not null)
            {
                vm.IsSelected = true;

                // Skips reloading the preview when the same item is picked again and no tour was running.
                if (wasRunning || !ReferenceEquals(SelectedTourItemVm, vm))
                {
                    SelectedTourItemVm = vm;
                    ViewContainerVm.LoadModel(vm.ConfigViewResourceVm);
                }
            }
            else
            {
                ViewContainerVm.Unload();
            }
        }

        public string? Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        public string? Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string? NumericId
        {
            get => _numericId;
            set => SetProperty(ref _numericId, value);
        }

        /// <summary>
        /// Returns the extra load time, in ms, for a view: 350 per video, 200 per audio and 150 per
        /// any other resource. A null model gives 0.
        /// </summary>
        private int GetViewResourceList(ResourceModel? resourceModel)
        {
            int totalWaitTime = 0;
            resourceModel?.ViewItems.ToList().ForEach(v =>
            {
                var viewModel = _resourceService.ResourceStreamModels?.FirstOrDefault(r => r.Id == v.ResourceId);
                var resourceVmType = ResourceHelper.GetResourceVmType(viewModel);
                if (resourceVmType == typeof(VideoResourceVm))
                {
                    totalWaitTime += 350;
                }
                else if (resourceVmType == typeof(AudioResourceVm))
                {
                    totalWaitTime += 200;
                }
                else
                {
                    totalWaitTime += 150;
                }
            });

            return totalWaitTime;
        }

        private void HandleMultiSelection()
        {
            // The shared checkbox is on only if every selected tour is visible; a single hidden
            // tour turns it off.
            IsMultiVisible = !_configTourResourceVms!.Any(v => !v!.IsVisible);
            RegisterProp();
        }

        private void HandleSingleSelection(ConfigTourResourceVm? configTourResourceVm)
        {
            Name = configTourResourceVm!.Name;
            IsHidden = !configTourResourceVm!.IsVisible;
            NumericId = configTourResourceVm!.ResourceModel.ShortcutNumber?.ToString() ?? "-";
            Description = configTourResourceVm!.ResourceModel.Description;

            // Items are built in their stored Order. A tour with no item list gets an empty
            // collection, which the TourItemVms setter flags as an error.
            TourItemVms = new(configTourResourceVm.ResourceModel.TourItems?.OrderBy(t => t.Order).Select(v =>
            {
                var vm = new TourItemVm(_resourceService.ResourceStreamModels) { RemoveCommand = RemoveTourItemCommand, SelectItemCommand = SelectItemCommand };
                vm.LoadModel(v);
                return vm;
            }).ToList() ?? new List<TourItemVm>());
            // Keeps the empty-list error current as items are added or removed later.
            TourItemVms.CollectionChanged += TourItemVms_CollectionChanged;

            // Selects the first item, so the preview shows it right after loading.
            ExecuteSelectItemCommand(TourItemVms.FirstOrDefault());
            RegisterProp();
        }

        /// <summary>
        /// Takes the current values as the clean baseline. The closures compare live values with
        /// captured copies, so a field edited back to its old value is no longer dirty.
        /// </summary>
        private void RegisterProp()
        {
            ClearRegistries();
            RegisterCollection(TourItemVms, true);

            if (IsMultipleSelected)
            {
                SetDirty(false);
                var isMultiVisible = IsMultiVisible;
                RegisterProp(nameof(IsMultiVisible), () => isMultiVisible != IsMultiVisible);
            }
            else if (string.IsNullOrWhiteSpace(_configTourResourceVm!.Id) || _configTourResourceVm!.Id == Guid.Empty.ToString())
            {
                SetError(TourItemVms is not null && !TourItemVms.Any(), false);
                SetDirty(true);
            }
            else
            {
                SetDirty(false);
                RegisterCollection(TourItemVms, false);
                var name = Name;
                var isHidden = IsHidden;
                var desc = Description;
                var numericId = NumericId;
                RegisterProp(nameof(Name), () => Name != name);
                RegisterProp(nameof(IsHidden), () => isHidden != IsHidden);
                RegisterProp(nameof(Description), () => Description != desc);
                RegisterProp(nameof(NumericId), () => NumericId != numericId);
            }
        }

        private void TourItemVms_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            SetError(TourItemVms is not null && !TourItemVms.Any(), false);
        }

        private bool _allowConfig;
        private bool _isMultiSelected;
        private bool _isMultiVisible;
        private bool _isTourRunning;
        private bool _showGlobalSpinner;
        private string? _description;
        private string? _name;
        private string? _numericId;
        private ICommand? _addViewCommand;
        private DelegateCommand<TourItemVm>? _selectItemCommand;
        private TourItemVm? _selectedTourItemVm;
        private ObservableCollection<TourItemVm>? _tourItemVms;
        private ICommand? _removeTourItemCommand;
        private ICommand? _runTourCommand;
    }

    /// <summary>
    /// One entry of a tour: the view to show and its dwell time, with change tracking on the dwell
    /// time only.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TourItemVm : ChangeNotifier
    {
        private readonly IReadOnlyList<ResourceModel> _resourceModels;
        private ConfigViewResourceVm _configViewResourceVm;
        private bool _isProcessed;
        private int _dwellTime;
        private bool _isSelected;

        public TourItemVm(IReadOnlyList<ResourceModel> resourceModels)
        {
            _resourceModels = resourceModels;
        }

        public DelegateCommand<TourItemVm>? SelectItemCommand { get; set; }

        /// <summary>
        /// Looks up and builds the view model once. _isProcessed stops repeated lookups even when
        /// no resource matches ViewId, in which case the result stays null.
        /// </summary>
        public ConfigViewResourceVm? ConfigViewResourceVm
        {
            get
            {
                if (_configViewResourceVm is null && !_isProcessed)
                {
                    var viewModel = _resourceModels.FirstOrDefault(r => r.Id == ViewId);
                    if (viewModel is not null)
                    {
                        _configViewResourceVm = ResourceFactory.GetResourceVm(viewModel) as ConfigViewResourceVm;
                    }
                    _isProcessed = true;
                }
                return _configViewResourceVm;
            }
        }
        public int DwellTime
        {
            get => _dwellTime;
            set => SetProperty(ref _dwellTime, value);
        }
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public string? Name { get; set; }

        public ICommand? RemoveCommand { get; set; }

        public Guid ViewId { get; set; }


        /// <summary>
        /// Also disposes the lazily built view model, if one was created.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            ClearRegistries();
            _configViewResourceVm?.Dispose();
        }

        /// <summary>
        /// The display name comes from the resource list; an unknown ViewId leaves Name null. The
        /// dwell time read here becomes the clean baseline.
        /// </summary>
        public void LoadModel(TourItem item)
        {
            DwellTime = item.DwellTime;
            Name = _resourceModels.FirstOrDefault(v => v.Id == item.ViewId)?.Name;
            ViewId = item.ViewId;
            RegisterProp();
        }

        /// <summary>
        /// Order is not set here; TourContainerVm.GetModel assigns it from the item's position in
        /// the list.
        /// </summary>
        internal TourItem GetModel()
        {
            return new TourItem
            {
                DwellTime = DwellTime,
                ViewId = ViewId
            };
        }

        private void RegisterProp()
        {
            var dwellTime = DwellTime;
            RegisterProp(nameof(DwellTime), () => DwellTime != dwellTime);
        }
    }
}
