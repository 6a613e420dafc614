/*
 * Shows resources in a filterable tree where the user edits each resource's numeric shortcut ID,
 * saves the changed ones and exports the visible ones to Excel. When the section is selected,
 * Handle subscribes once to the combined resource and resource-group streams. Each throttled
 * emission rebuilds the per-resource items, groups them into category items and loads them into
 * the shared _resourceTreeRoot, then applies the filter text. A signal on _stream, throttled
 * again, rebuilds _resourceNumericIdVmList from the loaded tree and attaches validation and change
 * tracking; Save and export both read that list. Reset replays the last received resources and
 * group tree through the same path.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Input;
using ClosedXML.Excel;
using DynamicData;
using Prism.Commands;
using Telerik.Windows.Controls.GridView;
using Unity;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Helper;

namespace Dravavik.Configuration.ViewModels.Resources.NumericId
{
    public class NumericIdConfigVm : ConfigSectionBaseVm
    {
        #region Private Fields
        private readonly IConfigService _configService;
        private readonly IFileService _fileService;
        private readonly ISystemLogger _logger;
        private readonly IResourceService _resourceService;
        private readonly IResourceVmFactory _resourceVmFactory;
        private readonly IUserSettingsService _userSettingsService;
        /// <summary>
        /// Signal subject: AssignView pushes to it after each tree rebuild, and the 500 ms
        /// throttled subscription turns a burst of rebuilds into a single UpdateValidators pass.
        /// </summary>
        private readonly Subject<object> _stream = new();
        /// <summary>
        /// Subscription to the resource streams; LoadResources subscribes only while this is null
        /// and otherwise reuses the cached _resources and _rootGroup.
        /// </summary>
        private IDisposable _disposable;
        private readonly IDisposable _validatorSubscription;
        /// <summary>
        /// The one tree instance reused across every rebuild; SelectedResourceTreeRoot is set to it
        /// so the view binds to the same object each time.
        /// </summary>
        private readonly ResourceTreeRoot _resourceTreeRoot = new();
        /// <summary>
        /// Flat list of every per-resource item from the latest ProcessResources run, disposed and
        /// replaced on each run.
        /// </summary>
        private List<ICollectionObject> _allCollectionObjects;
        /// <summary>
        /// Category-level items built from _allCollectionObjects; ToggleSpecialGroups appends or
        /// removes the artificial groups in place.
        /// </summary>
        private List<ICollectionObject> _collection;
        /// <summary>
        /// Current nesting depth during the recursive GetResourceTreeGroupItem; raised on entering
        /// a group with children and restored before returning.
        /// </summary>
        private int _index;
        /// <summary>
        /// Rebuilt by UpdateValidators from the materialized tree; Save, export and Dispose all
        /// work from this list.
        /// </summary>
        private List<ResourceNumericIdVm> _resourceNumericIdVmList;
        private List<ICollectionObject> _specialGroups;
        private List<ResourceModel> _resources;
        private ResourceGroupModel _rootGroup;
        private string _filterText = string.Empty;
        private ICommand _exportCommand;
        private bool _showGlobalSpinner;
        private bool _isExpanded;
        private ResourceTreeRoot _selectedResourceTreeRoot;

        #endregion

        #region Public Properties // getter/setters

        /// <summary>
        /// A Delegate Command is used to export all the visible resources to excel
        /// </summary>
        public ICommand ExportCommand => _exportCommand ??= new DelegateCommand(ExecuteExportCommand);

        /// <summary>
        /// It holds the value of filter text
        /// </summary>
        public string FilterText
        {
            get => _filterText;
            // A new filter re-marks the existing tree without rebuilding it, and expansion is
            // forced so matches inside collapsed groups become visible.
            set => SetProperty(ref _filterText, value, () =>
            {
                MarkAndApply();
                IsExpanded = true;
            });
        }

        /// <summary>
        /// Shows left panel spinner
        /// </summary>
        public bool ShowGlobalSpinner
        {
            get => _showGlobalSpinner;
            set => SetProperty(ref _showGlobalSpinner, value);
        }

        /// <summary>
        /// It indicates whether resources should be expanded or not
        /// </summary>
        public bool IsExpanded
        {
            get => _isExpanded;
            set => SetProperty(ref _isExpanded, value);
        }

        public ResourceTreeRoot SelectedResourceTreeRoot
        {
            get => _selectedResourceTreeRoot;
            set => SetProperty(ref _selectedResourceTreeRoot, value);
        }

        #endregion

        #region Constructor

        public NumericIdConfigVm(IResourceService resourceService, IUserSettingsService userSettingsService,
                                 [Dependency("ConfigResourceVmFactory")] IResourceVmFactory resourceVmFactory,
                                 IConfigService configService, IFileService fileService)
        {
            #region Base View Properties

            DisplayName = "Numeric ID";
            IconKey = ConfigIconKeys.NumericId;
            SectionCategory = SectionCategory.Resources;
            Order = 12;

            #endregion

            _resourceService = resourceService;
            _userSettingsService = userSettingsService;
            _resourceVmFactory = resourceVmFactory;
            _configService = configService;
            _fileService = fileService;

            // Example: if three trees are assigned within 500 ms, UpdateValidators runs once, 500
            // ms after the last one.
            _validatorSubscription = _stream.Throttle(TimeSpan.FromMilliseconds(500)).Subscribe(_ => UpdateValidators());

            TrackErrors = true;
        }

        #endregion

        #region Protected Methods

        public override async Task Handle(object metaInfo)
        {
            // Resources load only while this section is selected, but the navigation audit entry
            // is written either way.
            if (IsSelected)
            {
                // The initial expansion state comes from the remote user settings and falls back
                // to collapsed when any part of that chain is null.
                IsExpanded = _userSettingsService.UserSettings?.RemoteSettings?.Bag?.ResourceListInitialState ?? false;

                LoadResources();
            }

            await _auditLogger.Log("ConfigNumericId", "Navigation", "Click", "Clicked to: NumericId");
        }

        /// <summary>
        /// It dispose all the resources
        /// </summary>
        public override void Dispose()
        {
            _disposable?.Dispose();

            _allCollectionObjects?.Clear();
            _collection?.Clear();

            _resourceNumericIdVmList?.ForEach(v =>
            {
                // Uses the same call that UpdateValidators makes with true before it discards old
                // items, so change tracking no longer follows these objects.
                RegisterObject(v.ChangeDetectorObject, true);
            });
            _resourceNumericIdVmList?.Clear();

            _resourceTreeRoot.Dispose();
            _specialGroups?.ForEach(v => v.Dispose());
            _specialGroups = null;

            base.Dispose();

            _validatorSubscription?.Dispose();
        }

        // this command is used to reset to last save status
        public override void Reset(bool suppressSpinner)
        {
            // The spinner shows unless the caller suppresses it, and it is hidden once the rebuild
            // has been started.
            ShowGlobalSpinner = !suppressSpinner;

            base.Reset(suppressSpinner);

            // Change status is cleared first, and the tree is then rebuilt from the last received
            // data. If no data has arrived yet, ProcessResources returns without changing
            // anything.
            ResetChangeStatus();

            ProcessResources(_resources, _rootGroup);

            ShowGlobalSpinner = false;
        }

        protected override void ExecuteSaveSettings()
        {
            if (IsDirty)
            {
                // Only a dirty section is saved. Passing false shows the spinner during the save.
                Save(false);
            }
        }
        #endregion

        #region Public Methods

        public override async Task Save(bool suppressSpinner)
        {
            ShowGlobalSpinner = !suppressSpinner;

            // Only edited items are sent, and those whose number is "0" are left out. Example: A
            // dirty with "12", B dirty with "0" and C clean with "5" give a payload that holds
            // only A.
            var payload = _resourceNumericIdVmList.Where(v => v.ChangeDetectorObject.IsDirty && v.ShortcutNumber != "0").Select(v => new NumericIdModel
            {
                name = v.Name,
                ResourceId = v.ResourceVm.Id,
                ShortcutNumber = v.ShortcutNumber
            }).ToList();

            // On failure the spinner is hidden, but change status is kept, so the edits stay dirty
            // and can be saved again.
            var success = await _configService.UpdateNumericId(payload);

            ShowGlobalSpinner = false;

            if (success)
            {
                ResetChangeStatus();

                // Copies the saved numbers into the in-memory resource models without waiting for
                // the resource stream to emit again.
                NumericIdNotificationWithinThickClient(payload);

                await AuditOnSave();
            }
        }

        #endregion // Public Methods

        #region Private Methods
        private async Task AuditOnSave()
        {
            await _auditLogger.Log("ConfigNumericId", "Modification", "Update", "NumericIds modified");
        }

        private void NumericIdNotificationWithinThickClient(List<NumericIdModel> payload)
        {
            _ = Task.Run(() =>
            {
                foreach (var p in payload)
                {
                    // Resources are matched by comparing the model Id as a string with ResourceId;
                    // payload entries with no matching model are skipped.
                    var model = _resourceService.ResourceStreamModels.FirstOrDefault(res => res.Id.ToString() == p.ResourceId);
                    if (model == null)
                    {
                        continue;
                    }
                    // A numeric string becomes the shortcut ("12" becomes 12); anything that does
                    // not parse, such as an empty string, clears it to null.
                    model.ShortcutNumber = long.TryParse(p.ShortcutNumber, out var shortcut) ? shortcut : null;
                    _resourceService.UpdateResource(model);
                }
            });
        }

        private void LoadResources()
        {
            if (_disposable == null)
            {
                // CombineLatest emits only after both streams have produced a value, then pairs
                // each new value with the other stream's latest one. The 1.5 s throttle processes
                // only the last pair of a quiet period.
                _disposable = _resourceService.ResourceStream.CombineLatest(_resourceService.ResourceGroupStream , (r, rg) => (r, rg))
                                               .Throttle(TimeSpan.FromMilliseconds(1500)).Subscribe(v =>
                                               {
                                                   _resources = v.r;
                                                   _rootGroup = v.rg;

                                                   ProcessResources(_resources, _rootGroup);
                                               });
            }
            else
            {
                ProcessResources(_resources, _rootGroup);
            }
        }

        private static ICollectionObject GetResourceTreeItem(ResourceModel resourceModel, ISystemLogger systemLogger, IResourceVmFactory resourceVmFactory)
        {
            return new ResourceNumericIdVm(resourceModel, systemLogger, resourceVmFactory);
        }

        /// <summary>
        /// Recursively turns a group and its children into tree items and returns null when the
        /// group has no children or none of them survives. Example: called with _index 0, the group
        /// gets depth -1 and its leaves depth 0, while a nested group gets depth 0 and its leaves
        /// depth 1.
        /// </summary>
        public ResourceTreeGroupItem GetResourceTreeGroupItem(ResourceGroupModel model, Dictionary<Guid, ResourceModel> resourceModels, ISystemLogger logger = null)
        {
            var persistedIndex = _index;
            var resourceGroups = model.Children?.OrderBy(o => o.Order).ToList();
            if (resourceGroups != null && resourceGroups.Any())
            {
                _index += 1;
            }
            else
            {
                return null;
            }

            var items = resourceGroups
                        .Select(v =>
                        {
                            // A non-null result makes this child a resource leaf; otherwise the
                            // child is treated as a subgroup and recursed into.
                            var resourceModel = ResourceTreeHelper.ValidateResourceGroup(v, resourceModels);
                            ICollectionObject viewObject = null;
                            if (resourceModel != null)
                            {
                                viewObject = GetResourceTreeItem(resourceModel, logger, _resourceVmFactory);
                                viewObject.IsExpanded = IsExpanded;
                                viewObject.Depth = _index - 1;
                            }
                            else
                            {
                                viewObject = GetResourceTreeGroupItem(v, resourceModels, logger);
                            }

                            // Filtered-out leaves and subgroups that came back empty are dropped
                            // from the items.
                            if (viewObject == null || viewObject.IsFiltered)
                            {
                                return null;
                            }

                            return viewObject;
                        }).Where(v => v != null).ToList();

            var groupItem = new ResourceTreeGroupItem
            {
                Items = items,
                ResourceGroupModel = model,
                Depth = persistedIndex - 1,
                IsExpanded = IsExpanded,
                Type = model?.Name
            };

            groupItem.MapChildren();

            // This is always true here because an empty child list returned earlier, so _index is
            // restored to its value on entry.
            if (resourceGroups.Any())
            {
                _index -= 1;
            }

            // Returning null for an empty group happens after _index is restored, so depth
            // tracking stays correct for sibling groups.
            if (!groupItem.Items.Any())
            {
                return null;
            }

            return groupItem;
        }

        private static bool IsValidResource(ResourceType? resourceType)
        {
            // A null type is excluded, as are the listed non-device types; every other type gets a
            // numeric ID row.
            if (resourceType == null) return false;

            return resourceType switch
            {
                ResourceType.EmailRule or ResourceType.Location or ResourceType.Metadata
                    or ResourceType.ReferenceImage or ResourceType.ResourceGroup or ResourceType.XProtectIntegration or ResourceType.Shortcut => false,
                _ => true
            };
        }

        private void AddExcelRows(IXLWorksheet worksheet, List<List<string>> rows, int startingRow = 1)
        {
            var row = startingRow;
            rows.ForEach(r =>
            {
                var col = 0;
                r.ForEach(c =>
                {
                    // Columns are lettered 'A' plus the item's position, which gives single
                    // letters for up to 26 columns. Example: the second value on row 2 goes to
                    // "B2".
                    string cell = $"{(char)('A' + col++)}{row}";
                    worksheet.Cell(cell).Value = c;
                });
                row++;
            });
        }

        private void AssignView()
        {
            // Publishes the tree and signals the throttled validator rebuild; the list used by
            // Save and export is refreshed only after that signal fires.
            SelectedResourceTreeRoot = _resourceTreeRoot;
            _stream.OnNext(new object());
            HideProgressSpinner();
        }

        private async Task CalculateGroupTreeItems(List<ICollectionObject> resourceCollection, IEnumerable<ResourceModel> models,
                                                   ResourceGroupModel resourceGroupModel)
        {
            // Previous category items are disposed before they are replaced.
            _collection?.ForEach(v => v.Dispose());

            _collection = ResourceTreeHelper.GetCategoryTreeItems(resourceCollection, false);
            _collection.ForEach(c => c.IsExpanded = IsExpanded);
            _collection.ForEach(v => v.CreateView());

            await MaterializeViews();
        }

        private async Task CalculateTreeItems(List<ResourceModel> models, ResourceGroupModel resourceGroupModel, bool considerSpecialGroups)
        {
            // ProcessResources passes false, so special-group categories stay out of the base
            // collection and are added only through ToggleSpecialGroups.
            var collection = considerSpecialGroups ? _allCollectionObjects : _allCollectionObjects.Where(v => !ResourceHelper.IsSpecialGroupCategory(v.ResourceType)).ToList();
            await CalculateGroupTreeItems(collection, models, resourceGroupModel);

            await ConstructCollectionView();
        }

        private async Task ConstructCollectionView()
        {
            // Filter marking and view assignment run on the thread pool.
            await Task.Run(() =>
            {
                _resourceTreeRoot.MarkAndApply(_filterText);

                AssignView();
            });
        }

        /// <summary>
        /// Shortens text to at most length characters, including the "...". Example: a 40-character
        /// name with length 31 becomes its first 28 characters plus "...", which fits Excel's
        /// 31-character sheet-name limit.
        /// </summary>
        private string Ellipse(string text, int length)
        {
            if (text.Length <= length)
            {
                return text;
            }

            return text[..(length - 3)] + "...";
        }

        private void ExecuteExportCommand()
        {
            var header = new List<string>
            {
                "Resources Type",
                "Name",
                "Numeric ID"
            };

            // Exports only items that are both marked by the current filter and visible. Each row
            // follows the header order: parent name as the type, then name, then number.
            var rows = _resourceNumericIdVmList.Where(v => v.IsMarked && v.IsVisible).Select(r => new List<string>
            {
                r.Parent.Name,
                r.Name,
                r.ShortcutNumber
            }).ToList();

            ExportExcel(header, rows);
        }

        private void ExportExcel(List<string> header, List<List<string>> rows)
        {
            try
            {
                using var workbook = new XLWorkbook();

                // "All" sheet
                var worksheet = workbook.Worksheets.Add("All");
                // The header goes on row 1 and the auto-filter is set on that range alone; data
                // rows start at row 2.
                AddExcelRows(worksheet, [header]);
                worksheet.RangeUsed().SetAutoFilter();
                AddExcelRows(worksheet, rows.ToList(), 2);

                // Individual sheets grouped by Resources Type
                foreach (var group in rows.GroupBy(a => a[0]).Select(group => new { SheetName = group.Key, Data = group.OrderBy(x => x[0]) }).OrderBy(group => group.Data.First()[0]))
                {
                    worksheet = workbook.Worksheets.Add(Ellipse(group.SheetName, 31));
                    AddExcelRows(worksheet, [header]);
                    worksheet.RangeUsed().SetAutoFilter();
                    AddExcelRows(worksheet, group.Data.ToList(), 2);
                    // The type column is removed on per-type sheets because the sheet name already
                    // carries the type.
                    worksheet.Column("A").Delete();
                }

                // The file name is stamped with the local time down to the second.
                _fileService.SaveWorkbook(new FileDetails { Name = $"NumericIds.{DateTime.Now:yyyy.MM.dd.HH.mm.ss}.xlsx" }, workbook);
            }
            catch (TaskCanceledException)
            {
                // ignored since canceling the task is intended
            }
            catch (OperationCanceledException)
            {
                // same as TaskCanceledException
            }
        }

        /// <summary>
        /// Fire-and-forget: marking runs off the calling thread, and Refresh runs after the await.
        /// Any exception is swallowed.
        /// </summary>
        private async void MarkAndApply()
        {
            try
            {
                // The tree is read into a local before the background work starts.
                var tree = _resourceTreeRoot;

                await Task.Run(() =>
                {
                    tree.MarkAndApply(_filterText, false);
                });

                tree.Refresh();
            }
            catch (Exception)
            {
            }
        }

        private async Task MaterializeViews()
        {
            await _resourceTreeRoot.MaterializeViews(_collection);
        }

        private async void ProcessResources(List<ResourceModel> resources, ResourceGroupModel rootGroup)
        {
            try
            {
                #region Pre-Validations

                // When input is missing or empty, the method returns and the current tree stays as
                // it is.
                if (resources == null || !resources.Any() || rootGroup?.Children == null || !rootGroup.Children.Any())
                {
                    return;
                }

                #endregion

                var resourceModels = resources.Where(k => IsValidResource(k.ResourceType)).ToList();
                var vms = new ConcurrentBag<ICollectionObject>();

                // Items are built in parallel into a ConcurrentBag, so their order in
                // _allCollectionObjects is not preserved.
                Parallel.ForEach(resourceModels, s =>
                {
                    var resourceVm = GetResourceTreeItem(s, _logger, _resourceVmFactory);
                    resourceVm.IsExpanded = IsExpanded;

                    vms.Add(resourceVm);
                });

                // Old items are disposed only after the replacements have been built.
                _allCollectionObjects?.ForEach(k => k.Dispose());
                _allCollectionObjects = vms.ToList();

                await CalculateTreeItems(resourceModels, rootGroup, false);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns true when it re-materialized the views itself, and false when nothing changed so
        /// the caller can do that. Groups are added only when no artificial group is present and
        /// removed only when one is.
        /// </summary>
        private async Task<bool> ToggleSpecialGroups(bool considerSpecialGroups)
        {
            if (_allCollectionObjects == null)
            {
                return false;
            }

            if (considerSpecialGroups)
            {
                if (!_collection.Any(v => v is ResourceTreeGroupItem { IsArtificialGroup: true }))
                {
                    _specialGroups = ResourceTreeHelper.GetAdditionalResourceGroups(_allCollectionObjects);

                    _specialGroups.ForEach(v => v.CreateView());

                    _collection.AddRange(_specialGroups);

                    await MaterializeViews();

                    return true;
                }
            }
            else if (_collection.Any(v => v is ResourceTreeGroupItem { IsArtificialGroup: true }))
            {
                _specialGroups.ForEach(v => v.Dispose(false));

                // Removes exactly the special-group objects added earlier, leaving the regular
                // categories in place.
                _collection.Remove(_specialGroups);

                await MaterializeViews();

                return true;
            }

            return false;
        }

        private void UpdateValidators()
        {
            if (_resourceNumericIdVmList != null)
            {
                // Works on a copy because each item is unregistered and disposed while the list is
                // walked.
                var vms = new List<ResourceNumericIdVm>(_resourceNumericIdVmList);
                vms.ForEach(v =>
                {
                    RegisterObject(v.ChangeDetectorObject, true);

                    v.Dispose();
                });

                _resourceNumericIdVmList.Clear();
            }

            // Item2 of the materialized view is the flat item list that becomes the new
            // _resourceNumericIdVmList.
            var collection = ResourceTreeRoot.MaterializeCollectionView(_collection).Item2;
            _resourceNumericIdVmList = collection.Select(v => v as ResourceNumericIdVm).ToList();

            // One validator is built over the whole list and shared by every item.
            var validator = new ShortcutNumberValidator(_resourceNumericIdVmList);
            _resourceNumericIdVmList.ForEach(v =>
            {
                v.ShortcutNumberValidator = validator;
                RegisterObject(v.ChangeDetectorObject, false);
            });
        }

        private async Task VerifyShowInGroup()
        {
            // The ShowPlaybackChannels setting decides whether the special groups are shown; it is
            // false when any part of the settings chain is null.
            var showPlaybackList = _userSettingsService.UserSettings?.RemoteSettings?.Bag?.ShowPlaybackChannels ?? false;
            if (!await ToggleSpecialGroups(showPlaybackList))
            {
                await MaterializeViews();
            }
        }
        #endregion // Private Methods
    }
}
