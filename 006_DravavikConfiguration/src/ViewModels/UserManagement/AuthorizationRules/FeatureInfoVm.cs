using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Newtonsoft.Json;
using Prism.Commands;
using Dravavik.Common.Models.App;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.ViewModels.UserManagement.AuthorizationRules
{
    // One row of the feature permission list.
    public class FeatureInfoVm : ChangeNotifier
    {
        #region Private Fields

        private string? _extraData;
        private bool _isAllow;
        private bool _isEnabled;
        private bool _isLicensed = true;
        private bool _isSelected;
        private string? _name;
        private ICommand? _selectCommand;
        /// <summary>
        /// True only while UpdateState forces IsEnable off, so that change does not run
        /// FeatureToggleCommand.
        /// </summary>
        private bool _requestChange;

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// Id of the parent feature whose permission gates this one. LoadModel reads that entry to
        /// set IsAllow.
        /// </summary>
        public string ControllerId { get; internal set; }

        /// <summary>
        /// Gets or Sets a value that defines the indentation or depth level of a node within tree, to determines it's layer/fashions.
        /// </summary>
        public int Depth { get; set; }

        /// <summary>
        /// Gets or Sets Extra Permission Information.
        /// </summary>
        public string? ExtraData
        {
            get => _extraData;
            set => SetProperty(ref _extraData, value, "ExtraData");
        }

        /// <summary>
        /// Gets or Sets FeatureToggleCommand.
        /// </summary>
        public DelegateCommand<FeatureInfoVm>? FeatureToggleCommand { get; set; }

        /// <summary>
        /// Gets or Sets a unique identifier of Feature.
        /// </summary>
        public string? Id { get; set; }

        /// <summary>
        /// Gets or Sets a value that determines whether the permission is on or not.
        /// </summary>
        public bool IsAllow
        {
            get => _isAllow;
            set => SetProperty(ref _isAllow, value, "IsAllow");
        }

        public bool IsEnable
        {
            get => _isEnabled;
            // A change to IsEnable runs FeatureToggleCommand with this item unless UpdateState is
            // making it. Assignments made in LoadModel also run it.
            set => SetProperty(ref _isEnabled, value, () =>
            {
                // by design. if it is not from UpdateState()
                if (!_requestChange)
                {
                    FeatureToggleCommand?.Execute(this);
                }
            });
        }

        public bool IsLicensed
        {
            get => _isLicensed;
            set => SetProperty(ref _isLicensed, value, "IsLicensed");
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value, "IsSelected");
        }

        /// <summary>
        /// Gets or Sets Name, Default.
        /// </summary>
        public string? Name
        {
            get => _name;
            set => SetProperty(ref _name, value, "Name");
        }

        /// <summary>
        /// Gets or Sets a value that defines the order of Control.
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// Gets or Sets a value to determine the behavior of a feature toggle.
        /// </summary>
        [JsonIgnore]
        public ICommand SelectCommand => _selectCommand ??= new DelegateCommand<bool?>(ExecuteSelectionCommand);

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Maps a permission name to its parent feature's entry, and names not listed map to the
        /// entry with the same name. Returns null when the list is null or nothing matches. For
        /// example, "SaveQuery" gives "EventQuery", whose own parent is "Search".
        /// </summary>
        public PermissionFeature? GetFeatureController(List<PermissionFeature> featurePermission, string permissioName)
        {
            switch (permissioName)
            {
                case "CreateBookmark":
                case "EditAndDeleteBookmark":
                    return featurePermission?.FirstOrDefault(v => v.Name == "Bookmark");//Bookmark

                case "EventQuery":
                case "AuditLogs":
                    return featurePermission?.FirstOrDefault(v => v.Name == "Search");//Search

                case "SaveQuery":
                case "EditAndDeleteEventQuery":
                case "QueryResultOnDoubleClick":
                    return featurePermission?.FirstOrDefault(v => v.Name == "EventQuery");//EventQuery     

                case "NetworkDevices":
                case "UserManagement":
                case "Resources":
                case "System":
                case "Maintenance":
                case "PartnerResources":
                case "Advanced":
                    // The configuration pages are controlled by Configuration.
                    return featurePermission?.FirstOrDefault(v => v.Name == "Configuration");

                case "NotSync":
                    // The sync list view is controlled by NetworkDevices.
                    return featurePermission?.FirstOrDefault(v => v.Name == "NetworkDevices");

                case "WiperAndWasher"://PTZ
                case "AlarmMonitorVmdc":
                    return featurePermission?.FirstOrDefault(v => v.Name == "Resources");//Resource     

                case "AccessList":
                    return featurePermission?.FirstOrDefault(v => v.Name == "System");//system

                case "RecordingServers":
                case "InternetGateways":
                case "Cameras":
                case "ApplicationServer":
                case "CyberSecurity":
                case "ActivityMapping":
                    return featurePermission?.FirstOrDefault(v => v.Name == "Dashboard");//dashboard
                default:
                    return featurePermission?.FirstOrDefault(v => v.Name == permissioName);
            }
        }

        public void LoadModel(AuthorizationRole permission)
        {
            _suppressDirtyChanges = true;
            // Without an entry for this Id, every value stays as it was.
            var feature = permission.FeaturePermission?.Find(f => f.FeatureId == Id);
            if (feature != null)
            {
                IsEnable = feature.Permission == FeaturePermissionKind.ReadWrite;
                // Missing extra data defaults to "All".
                ExtraData = feature.ExtraData ?? "All";
                var select = permission.FeaturePermission.FirstOrDefault(k => k.FeatureId == ControllerId);
                // A feature that is its own controller is always allowed. Otherwise it is allowed
                // only when the controller's entry exists and is ReadWrite.
                if(ControllerId == feature.FeatureId)
                {
                    IsAllow = true;
                }
                else
                {
                    IsAllow =  select != null ? select.Permission == FeaturePermissionKind.ReadWrite : false;
                }                
            }

            _suppressDirtyChanges = false;
        }

        public void RegisterChanges()
        {
            // Values at call time become the baseline that later edits are compared with.
            var isEnable = IsEnable;

            RegisterProp(nameof(IsEnable), () => !(IsEnable == isEnable));
            var extra = ExtraData;
            RegisterProp(nameof(ExtraData), () => ExtraData != extra);
        }

        public void UpdateState(bool state)
        {
            // Turning the parent off also clears IsEnable without running the toggle command.
            // Turning it on leaves IsEnable unchanged.
            IsAllow = state;
            if (!IsAllow)
            {
                _requestChange = true;
                IsEnable = false;
                _requestChange = false;
            }

        }

        internal void ResetChanges()
        {
            ClearRegistries();
            SetDirty(false);
        }

        internal void Validate(FeatureInfoVm v)
        {
            // The given feature's IsEnable becomes this item's allowance, so switching a parent
            // off switches this child off.
            UpdateState(v.IsEnable);
        }

        #endregion Public Methods

        #region Private Methods

        private void ExecuteSelectionCommand(bool? value)
        {
            // A null value from the binding counts as unselected.
            IsSelected = value ?? false;
        }

        #endregion Private Methods
    }
}
