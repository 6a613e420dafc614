/*
 * Builds and edits the system-level feature permissions of an authorization role for a WPF view.
 * LoadSystemPermissionFeature turns the incoming features into FeatureInfoVm items: it keeps only
 * names found in a fixed order table, drops restricted ids, sorts the items and links each one to
 * its controlling feature. The items sit in FeatureInfoCol behind a filterable collection view.
 * LoadRoleInfo or CopyRoleInfo then apply a role's values to every item, commands switch selected
 * items on or off or pass a toggle down to dependent features, and GetModel exports one
 * FeaturePermission per item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Prism.Commands;
using Prism.Mvvm;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Dravavik.Common.Extensions;

namespace Dravavik.Configuration.ViewModels.UserManagement.AuthorizationRules
{
    public class SystemAuthVm : ChangeNotifier
    {
        /// <summary>
        /// Holds the list built by the most recent LoadSystemPermissionFeature call that received
        /// at least one feature.
        /// </summary>
        private List<FeatureInfoVm> _features;
        /// <summary>
        /// Guard that stops a nested AllSelected set, if updating an item leads back here, from
        /// starting a second pass over the items.
        /// </summary>
        private bool _ignoreSelectionChange;
        /// <summary>
        /// Maps a feature name to its sort position and depth level. Names missing from this table
        /// never become items.
        /// </summary>
        private readonly Dictionary<string, (int Order, int Depth)> _authOrderList = [];
        private readonly int _firstChildDepth = 4;
        private readonly int _parentDepth = 1;
        /// <summary>
        /// Features whose Id equals one of these values are left out of the list entirely.
        /// </summary>
        private readonly string[] _restrictedFeatureId = ["00000000-0000-0000-0000-000000000009", "00000000-0000-0000-0000-000000000010"];
        private readonly int _secChildDepth = 7;
        private bool _allSelected;
        private ICollectionView _featureCollectionView;
        private ObservableCollection<FeatureInfoVm> _featureInfoCol = [];
        private DelegateCommand<FeatureInfoVm> _featureToggleCommand;
        private DelegateCommand _offSelectedFeatureCommand;
        private DelegateCommand _onSelectedFeatureCommand;
        private string _filterText = string.Empty;

        public SystemAuthVm(IUserManagementService userManagementService)
        {
            // The order table must be filled before any features are loaded, because loading
            // filters on it.
            SystemAuthOrderList();
            FeatureCollectionView = CollectionViewSource.GetDefaultView(FeatureInfoCol);
            // Matches are case-insensitive substrings of Name. An empty or null filter text gives
            // an empty search string, which every name contains, so all items show.
            FeatureCollectionView.Filter = v => v is FeatureInfoVm vm && vm.Name.Contains(_filterText ?? string.Empty, StringComparison.OrdinalIgnoreCase);
            GetAuthZStream();
        }

        public bool AllSelected
        {
            get => _allSelected;
            set
            {
                _ = SetProperty(ref _allSelected, value);
                if (!_ignoreSelectionChange)
                {
                    _ignoreSelectionChange = true;
                    // Pushes the new value to every item, including items the view filter
                    // currently hides.
                    FeatureInfoCol.ToList().ForEach(v => v.IsSelected = _allSelected);
                    _ignoreSelectionChange = false;
                }
            }
        }

        public ICollectionView FeatureCollectionView
        {
            get => _featureCollectionView;
            set => SetProperty(ref _featureCollectionView, value);
        }

        public ObservableCollection<FeatureInfoVm> FeatureInfoCol
        {
            get => _featureInfoCol;
            set => SetProperty(ref _featureInfoCol, value);
        }

        public DelegateCommand<FeatureInfoVm> FeatureToggleCommand => _featureToggleCommand ?? (_featureToggleCommand = new DelegateCommand<FeatureInfoVm>(ExecuteFeatureToggleCommand));

        public DelegateCommand OffSelectedFeatureCommand => _offSelectedFeatureCommand ?? (_offSelectedFeatureCommand = new DelegateCommand(ExecuteFeatureOffCommand, CanExecuteFeatureCommand));

        public DelegateCommand OnSelectedFeatureCommand => _onSelectedFeatureCommand ?? (_onSelectedFeatureCommand = new DelegateCommand(ExecuteFeatureOnCommand, CanExecuteFeatureCommand));

        /// <summary>
        /// Detaches the handler added during loading before clearing, so removed items no longer
        /// raise command updates.
        /// </summary>
        public void CleanUp()
        {
            foreach (FeatureInfoVm v in FeatureInfoCol)
            {
                v.PropertyChanged -= V_PropertyChanged;
            }
            FeatureInfoCol.Clear();
            ResetChanges();
        }

        public void CopyRoleInfo(AuthorizationRole permission)
        {
            // An empty role id gives every item the same fixed state: disabled, "All" as extra
            // data, and allowed only when the feature is its own controller. A null role compares
            // as not equal and falls through to LoadModel.
            if (permission?.Id == Guid.Empty)
            {
                FeatureInfoCol.ToList().ForEach(v =>
                {
                    v.IsEnable = false;
                    v.ExtraData = "All";
                    v.IsAllow = v.ControllerId == v.Id;
                });
                return;
            }

            FeatureInfoCol.ToList().ForEach(v => v.LoadModel(permission));
        }

        public void Filter(string filter)
        {
            _filterText = filter;
            FeatureCollectionView?.Refresh();
        }

        public void LoadRoleInfo(AuthorizationRole permission)
        {
            // The flag stays set for the whole load and is cleared only after every item has been
            // updated.
            _suppressDirtyChanges = true;

            if (permission?.Id == Guid.Empty)
            {
                FeatureInfoCol.ToList().ForEach(v =>
                {
                    v.IsEnable = false;
                    v.ExtraData = "All";
                    v.IsAllow = v.ControllerId == v.Id;
                    v.FeatureToggleCommand = FeatureToggleCommand;
                });
            }
            else
            {
                // For a role with a real id, each item drops its tracked changes, loads the role,
                // and is registered again. The empty-id branch above registers nothing.
                FeatureInfoCol.ToList().ForEach(v =>
                {
                    v.ResetChanges();
                    v.LoadModel(permission);
                    v.FeatureToggleCommand = FeatureToggleCommand;
                    v.RegisterChanges();
                    RegisterObject(v, false);
                });
            }

            _suppressDirtyChanges = false;
        }

        public void LoadSystemPermissionFeature(List<PermissionFeature> feature)
        {
            FeatureInfoCol.Clear();

            // A null or empty list leaves the collection empty.
            if (feature?.Count > 0)
            {
                // The filtered list also feeds the controller lookup below, so a controller must
                // be a known name too, restricted ones included.
                feature = [.. feature.Where(v => _authOrderList.ContainsKey(v.Name))];
                _features = [..feature.
                    Where(s => !_restrictedFeatureId.Any(r => r == s.Id)).
                    Select(v =>
                    {
                        FeatureInfoVm f = new()
                        {
                            Id = v.Id,
                            Name = v.Name
                        };

                        // The earlier filter guarantees the name is in the table, so the lookup
                        // succeeds here. A default depth of 0 would map to parent depth.
                        f.Order = _authOrderList.TryGetValue(v.Name, out var order)
                            ? order.Order
                            : _authOrderList.Count + 1;

                        f.Depth = order.Depth == 0
                            ? _parentDepth
                            : order.Depth;

                        f.IsLicensed = IsFeatureLicensed(v.Name);

                        PermissionFeature feat = f.GetFeatureController(feature, v.Name);

                        f.ControllerId = feat.Id;

                        // Each item reports selection changes so the on/off commands can recheck
                        // whether they are enabled.
                        f.PropertyChanged += V_PropertyChanged;

                        return f;
                    }).
                                        OrderBy(s => s.Order)];

                FeatureInfoCol.AddRange(_features);
            }
        }

        internal List<FeaturePermission> GetModel()
        {
            // Reads the underlying collection, not the filtered view, so hidden items are exported
            // too, in collection order.
            return [.. FeatureInfoCol.
                Select(v =>
                {
                    // Monitoring is always exported as ReadWrite, whatever IsEnable says. Every other
                    // feature is ReadWrite when enabled and None otherwise.
                    return new FeaturePermission()
                    {
                        FeatureId = v.Id,
                        FeatureName = v.Name,
                        Permission = v.Name == "Monitoring" ? Dravavik.Common.Models.App.FeaturePermissionKind.ReadWrite : FeaturePermissionType(v.IsEnable),
                        ExtraData = v.ExtraData
                    };
                })];
        }

        internal void ResetChanges()
        {
            // Registries are cleared before the change status is reset.
            ClearRegistries();
            ResetChangeStatus();
        }

        /// <summary>
        /// Bulk on/off needs at least two selected items. With one selected, both commands stay
        /// disabled; with two, they are enabled.
        /// </summary>
        private bool CanExecuteFeatureCommand() => FeatureInfoCol.Where(v => v.IsSelected == true).Count() > 1;

        private void ExecuteFeatureOffCommand()
        {
            FeatureInfoCol.Where(v => v.IsSelected == true).ToList().ForEach(f => f.IsEnable = false);
        }

        private void ExecuteFeatureOnCommand()
        {
            FeatureInfoCol.Where(v => v.IsSelected == true).ToList().ForEach(f => f.IsEnable = true);
        }

        /// <summary>
        /// Handles two levels: each direct dependent of v (controller id equals v.Id, excluding v
        /// itself, since a root is its own controller) is validated against v. If that leaves the
        /// dependent disabled, the dependent's own dependents are switched off as well.
        /// </summary>
        private void ExecuteFeatureToggleCommand(FeatureInfoVm v)
        {
            FeatureInfoCol.Where(f => f.Id != v.Id && f.ControllerId != null && f.ControllerId == v.Id).ToList().ForEach(c =>
            {
                c.Validate(v);
                if (!c.IsEnable)
                {
                    FeatureInfoCol.Where(w => w.Id != c.Id && w.ControllerId != null && c.Id == w.ControllerId).ToList().
                    ForEach(d => d.UpdateState(false));
                }
            });
        }

        /// <summary>
        /// false maps to None and true maps to ReadWrite.
        /// </summary>
        private Dravavik.Common.Models.App.FeaturePermissionKind FeaturePermissionType(bool isEnabled)
        {
            return !isEnabled ? Dravavik.Common.Models.App.FeaturePermissionKind.None : Dravavik.Common.Models.App.FeaturePermissionKind.ReadWrite;
        }

        /// <summary>
        /// A blank name counts as licensed. Only two names depend on license flags, and every other
        /// name is licensed.
        /// </summary>
        private bool IsFeatureLicensed(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return true;

            return name switch
            {
                "VmdcControl" => _authZService.LicAllowVmdcControl,
                "ControlledMonitors" => _authZService.AllowAlarmMonitorVmdc,
                _ => true,
            };
        }

        /// <summary>
        /// Adds 39 entries with orders 1 to 39. Dictionary.Add throws on a duplicate key, so this
        /// runs once, from the constructor. Parent depth (1) marks Monitoring, Search,
        /// Configuration, Dashboard and AlarmManagement; the features after each of them use depth
        /// 4 or 7.
        /// </summary>
        private void SystemAuthOrderList()
        {
            _authOrderList.Add("Monitoring", (1, _parentDepth));
            _authOrderList.Add("MediaExport", (2, _firstChildDepth));
            _authOrderList.Add("OverrideMasking", (3, _firstChildDepth));
            _authOrderList.Add("UserSettings", (4, _firstChildDepth));
            _authOrderList.Add("AllowViewOverwrite", (5, _firstChildDepth));
            _authOrderList.Add("Bookmark", (6, _firstChildDepth));
            _authOrderList.Add("CreateBookmark", (7, _secChildDepth));
            _authOrderList.Add("EditAndDeleteBookmark", (8, _secChildDepth));
            _authOrderList.Add("DetachWindow", (9, _firstChildDepth));
            _authOrderList.Add("CreatingSnapshot", (10, _firstChildDepth));
            _authOrderList.Add("ControlledMonitors", (11, _firstChildDepth));
            _authOrderList.Add("VmdcControl", (12, _firstChildDepth));
            _authOrderList.Add("TwoWayAudio", (13, _firstChildDepth));
            _authOrderList.Add("Search", (14, _parentDepth));
            _authOrderList.Add("EventQuery", (15, _firstChildDepth));
            _authOrderList.Add("SaveQuery", (16, _secChildDepth));
            _authOrderList.Add("EditAndDeleteEventQuery", (17, _secChildDepth));
            _authOrderList.Add("QueryResultOnDoubleClick", (18, _secChildDepth));
            _authOrderList.Add("AuditLogs", (19, _firstChildDepth));
            _authOrderList.Add("Configuration", (20, _parentDepth));
            _authOrderList.Add("NetworkDevices", (21, _firstChildDepth));
            _authOrderList.Add("NotSync", (22, _secChildDepth));
            _authOrderList.Add("Resources", (23, _firstChildDepth));
            _authOrderList.Add("AlarmMonitorVmdc", (24, _secChildDepth));
            _authOrderList.Add("WiperAndWasher", (25, _secChildDepth));
            _authOrderList.Add("PartnerResources", (26, _firstChildDepth));
            _authOrderList.Add("Advanced", (27, _firstChildDepth));
            _authOrderList.Add("UserManagement", (28, _firstChildDepth));
            _authOrderList.Add("System", (29, _firstChildDepth));
            _authOrderList.Add("AccessList", (30, _secChildDepth));
            _authOrderList.Add("Maintenance", (31, _firstChildDepth));
            _authOrderList.Add("Dashboard", (32, _parentDepth));
            _authOrderList.Add("ApplicationServer", (33, _firstChildDepth));
            _authOrderList.Add("RecordingServers", (34, _firstChildDepth));
            _authOrderList.Add("Cameras", (35, _firstChildDepth));
            _authOrderList.Add("InternetGateways", (36, _firstChildDepth));
            _authOrderList.Add("CyberSecurity", (37, _firstChildDepth));
            _authOrderList.Add("ActivityMapping", (38, _firstChildDepth));
            _authOrderList.Add("AlarmManagement", (39, _parentDepth));
        }

        private void V_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only selection changes re-evaluate the commands. Changes to IsEnable or other
            // properties are ignored here.
            if (e.PropertyName == "IsSelected")
            {
                OnSelectedFeatureCommand?.RaiseCanExecuteChanged();
                OffSelectedFeatureCommand?.RaiseCanExecuteChanged();
            }
        }
    }
}
