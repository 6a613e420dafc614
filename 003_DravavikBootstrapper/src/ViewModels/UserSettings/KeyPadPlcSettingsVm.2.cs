/*
 * Settings page view model for keypads and PLC controllers on the local PC, backed by an
 * IPLCService. When enabling is switched on, or Reconnect runs, GetPLCInterfaces asks the service
 * for device options and stored interface data. It removes duplicates within each interface type
 * and wraps each remaining entry in a PLCInterfaceContainerVm, whose PropertyChanged is passed on
 * as a change of PlcContainerVms. Init loads the persisted local settings, Save writes them back
 * and sends the interface list to the service, and Reset restores state from Cloned, the Json.NET
 * snapshot taken by UpdateClonedObject. IsDirty compares the live state with that snapshot.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Newtonsoft.Json;
using Prism.Commands;
using PrismLib.Contracts.Mvvm;
using Dravavik.Bootstrapper.Views.UserSettings;
using Dravavik.Common.Contracts;
using Dravavik.Common.Contracts.PLC;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.App.UserSettings;
using Dravavik.Common.Models.PLC;
using Dravavik.Common.Services.Helpers;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Bootstrapper.ViewModels.UserSettings
{
    public class KeypadPLCSettingsVm : SettingsVmBase
    {
        #region Constructor

        /// <summary>
        /// With a null service no setup runs at all: no locale subscription, no header or icon, no
        /// authorization subscription and no Init call.
        /// </summary>
        public KeypadPLCSettingsVm(IPLCService plcService)
        {
            _plcService = plcService;
            if (_plcService != null)
            {
                SubscribeLocaleChange();
                Order = 7;
                IconKey = IconKeys.Keypad;
                Help = "Configure keypads and PLC controllers connected to the local client PC.For first configuration a link to the required service installation is provided.\nAccess to this option can be disabled by user authorization.";
                Header = "key_pad";
                // ValidateAuthZ runs on each value of the authorization stream and recomputes
                // IsEnabled, AllowSendToAllMonitors and IsLicensed.
                GetAuthZStream().Subscribe(ValidateAuthZ);
                Init();
            }
        }

        #endregion

        #region Implementation

        #region Data Members

        private IPLCService _plcService;

        [JsonIgnore] private List<PLCInterfaceType> PLCInterfaceTypes { get; set; }

        private bool _isConnected;

        [JsonIgnore]
        public bool IsConnected
        {
            get => _isConnected;
            set => SetProperty(ref _isConnected, value);
        }

        private bool _isEditUser;

        [JsonProperty]
        public bool IsEditUser
        {
            get => _isEditUser;
            set => SetProperty(ref _isEditUser, value);
        }
        private string _userName;

        [JsonProperty]
        public string UserName
        {
            get => _userName;
            set => SetProperty(ref _userName, value);
        }
        private string _password;

        [JsonProperty]
        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        private bool _isEnableChanged;
        private bool _isPLCEnable;

        [JsonIgnore]
        public bool IsPLCEnable
        {
            get => _isPLCEnable;
            set
            {
                // Records whether this assignment flipped the value. Assigning the current value
                // again sets it back to false. Init and Save clear it so that only an unsaved
                // toggle counts as a change.
                _isEnableChanged = value != _isPLCEnable ? true : false;
                SetProperty(ref _isPLCEnable, value);

                // Every assignment of true starts a fetch, even an unchanged one. The fetch is
                // async void and is not awaited.
                if (_isPLCEnable)
                {
                    GetPLCInterfaces();
                }
            }
        }

        private bool _allowSendToAllMonitors;

        [JsonIgnore]
        public bool AllowSendToAllMonitors
        {
            get => _allowSendToAllMonitors;
            set => SetProperty(ref _allowSendToAllMonitors, value);
        }

        private bool _isSendToAllClient;

        [JsonProperty]
        public bool IsSendToAllClient
        {
            get => _isSendToAllClient;
            set
            {
                // A true value is forced to false unless authorization allows sending to all
                // monitors. The stored choice therefore depends on ValidateAuthZ having set
                // AllowSendToAllMonitors first.
                if (!AllowSendToAllMonitors)
                {
                    value = false;
                }
                SetProperty(ref _isSendToAllClient, value);
            }
        }

        private DeviceOptions _deviceOptions;
        public DeviceOptions DeviceOptions
        {
            get => _deviceOptions;
            set => SetProperty(ref _deviceOptions, value);
        }

        /// <summary>
        /// Builds the supported interface kinds from the option objects that are present, in the
        /// fixed order serial, TCP, 14XX, 1500SCCS, keypad. Each object's Type is stamped with its
        /// property name, for example "PLC_Tcp". This is the key later matched against
        /// PLCInterfaceData.Type. The passed objects are modified in place, and null options give
        /// an empty list.
        /// </summary>
        public List<PLCInterfaceType> GetPLCInterfaceTypes(DeviceOptions deviceOptions)
        {
            List<PLCInterfaceType> interfaces = new List<PLCInterfaceType>();
            if (deviceOptions == null)
            {
                return interfaces;
            }
            
            
            if (deviceOptions.PLC_Serial is not null)
            {
                deviceOptions.PLC_Serial.Type = nameof(deviceOptions.PLC_Serial);
                interfaces.Add(deviceOptions.PLC_Serial);
            }
            
            if (deviceOptions.PLC_Tcp is not null)
            {
                deviceOptions.PLC_Tcp.Type = nameof(deviceOptions.PLC_Tcp);
                interfaces.Add(deviceOptions.PLC_Tcp);
            }

            if (deviceOptions.Vn_14XX is not null)
            {
                deviceOptions.Vn_14XX.Type = nameof(deviceOptions.Vn_14XX);
                interfaces.Add(deviceOptions.Vn_14XX);
            }
            
            if (deviceOptions.Vn_1500SCCS is not null)
            {
                deviceOptions.Vn_1500SCCS.Type = nameof(deviceOptions.Vn_1500SCCS);
                interfaces.Add(deviceOptions.Vn_1500SCCS);
            }

            if (deviceOptions.Vn_Keypad is not null)
            {
                deviceOptions.Vn_Keypad.Type = nameof(deviceOptions.Vn_Keypad);
                interfaces.Add(deviceOptions.Vn_Keypad);
            }
            
            return interfaces;
        }

        private ObservableCollection<PLCInterfaceContainerVm> _plcContainerVms = new ObservableCollection<PLCInterfaceContainerVm>();
        public ObservableCollection<PLCInterfaceContainerVm> PlcContainerVms
        {
            get => _plcContainerVms;
            set => SetProperty(ref _plcContainerVms, value);
        }

        #endregion

        #region Commands

       [JsonIgnore]
        public ICommand ReconnectCommand => _reconnectCommand ?? (_reconnectCommand = new DelegateCommand(Reconnect));

        [JsonIgnore]
        private ICommand _reconnectCommand;

        /// <summary>
        /// Reconnecting simply reruns the whole fetch from the service.
        /// </summary>
        private void Reconnect()
        {
            GetPLCInterfaces();
        }
        
        [JsonIgnore]
        public ICommand PlusCommand
        {
            // ObservesCanExecute ties the button's enabled state to IsConnected. Plus still checks
            // the flag itself.
            get { return _plusCommand ?? (_plusCommand = new DelegateCommand(Plus).ObservesCanExecute(() => IsConnected)); }
        }

        [JsonIgnore]
        private ICommand _plusCommand;

        private void Plus()
        {
            if (!IsConnected)
            {
                return;
            }

            // If one of the current connections isn't valid, don't allow adding another one.
            if (PlcContainerVms.Any(t => !t.IsDeleted && !t.Validate()))
            {
                return;
            }
            
            // Add a new, uninitialized connection.
            PLCInterfaceContainerVm vm = new() { ListPLCInterfaceTypes = PLCInterfaceTypes };
            // Edits in the new row then raise PlcContainerVms on this page, which refreshes
            // dirty-state bindings.
            vm.PropertyChanged += Vm_PropertyChanged;

            vm.UpdateClonedObject();
            PlcContainerVms.Add(vm);
            RaisePropertyChanged(nameof(PlcContainerVms));
        }

        /// <summary>
        /// Loads device options and interface rows from the service. Because the method is async
        /// void, callers such as Save continue before it finishes. A null options result returns
        /// early and leaves IsConnected and the current rows unchanged. The finally block hides the
        /// spinner on every path, including that early return and swallowed cancellations.
        /// </summary>
        private async void GetPLCInterfaces()
        {
            try
            {
                ShowProgressSpinner();
                DeviceOptions = await _plcService.GetDeviceOptions();
                                
                if (DeviceOptions == null)
                {
                    return;
                }

                IsConnected = true;
                
                // The types must be set before TransformDeviceOptionData and InterfaceVmFactory
                // run, since both read PLCInterfaceTypes.
                PLCInterfaceTypes = GetPLCInterfaceTypes(_deviceOptions);
                    
                // The old rows are detached before being replaced so that discarded rows no longer
                // raise changes here.
                PlcContainerVms?.ToList().ForEach(v => v.PropertyChanged -= Vm_PropertyChanged);
                
                var plcInterfaces = await _plcService.GetInterfaceData();
                
                // If the service returns null or no entries, the existing collection object is
                // kept.
                if (plcInterfaces != null && plcInterfaces.Any())
                {
                    // Null entries are dropped and the rest are grouped by their Type string. Each
                    // group is deduplicated and wrapped separately by TransformDeviceOptionData.
                    var filteredPlcIntfs =
                        plcInterfaces.Where(v => v != null)
                                     .GroupBy(v => v.Type).SelectMany(v => TransformDeviceOptionData(v.ToList()));
                    
                    PlcContainerVms = new ObservableCollection<PLCInterfaceContainerVm>(filteredPlcIntfs);
                }
                
                // The snapshot is taken after the load, so freshly fetched data counts as
                // unchanged.
                UpdateClonedObject();
            }
            catch (TaskCanceledException) { }
            catch (OperationCanceledException) { }
            finally
            {
                HideProgressSpinner();
            }
        }
        
        /// <summary>
        /// Receives one group sharing a single Type and keeps the first entry per distinct port or
        /// serial. Example: TCP entries on ports 502, 502 and 503 give two rows, for 502 and 503.
        /// An unlisted type leaves the list empty, so it produces no rows.
        /// </summary>
        private List<PLCInterfaceContainerVm> TransformDeviceOptionData(List<PLCInterfaceData> plcInterfaces)
        {
            if (!plcInterfaces.Any())
            {
                return new List<PLCInterfaceContainerVm>();
            }

            List<PLCInterfaceData> filteredPlcInterfaces = new List<PLCInterfaceData>();
            var interfaceType = plcInterfaces.FirstOrDefault()?.Type;
            
            switch (interfaceType)
            {
                case nameof(DeviceOptions.Vn_1500SCCS):
                case nameof(DeviceOptions.PLC_Tcp):
                    filteredPlcInterfaces = plcInterfaces
                        .GroupBy(v => v.Tcp.Port).Select(v => v.First()).ToList();
                    break;
               
                case nameof(DeviceOptions.Vn_Keypad):
                    // Without a VnKeypad reference type, the break leaves the filtered list empty
                    // and no keypad rows appear.
                    if (PLCInterfaceTypes.Where(d => d.Type == nameof(DeviceOptions.Vn_Keypad))
                                         .FirstOrDefault() is not VnKeypad vnKeypad)
                    {
                        break;
                    }
                    
                    // Only USB ports that are non-zero and listed in the keypad reference's
                    // Usb.Port collection survive. The first entry per such port is kept.
                    filteredPlcInterfaces = plcInterfaces.GroupBy(v => v.Usb.Port).Where(p =>p.Key != 0 && vnKeypad.Usb.Port.Contains(p.Key)).Select(v => v.First()).ToList();
                    break;
                
                case nameof(DeviceOptions.Vn_14XX):
                case nameof(DeviceOptions.PLC_Serial):
                    filteredPlcInterfaces = plcInterfaces
                        .GroupBy(v => v.Serial).Select(v => v.First()).ToList();
                    break;
            }
            
            // Each surviving entry becomes a row that is subscribed for change relay and then
            // snapshotted.
            return filteredPlcInterfaces.Select(v =>
            {
                var vm = InterfaceVmFactory(v, _deviceOptions);
                vm.PropertyChanged += Vm_PropertyChanged;
                vm.UpdateClonedObject();
                return vm;
            }).ToList();
        }

        private void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(PlcContainerVms));
        }

        #endregion

        #region Functional

        /// <summary>
        /// Picks the matching type entry by its Type string and creates the concrete interface
        /// editor. The editor receives the reference object from deviceOptions, which supplies
        /// limits such as the TCP minimum port. An unlisted type leaves ActivePLCInterfaceVm unset,
        /// and Save's null filter skips such rows.
        /// </summary>
        private PLCInterfaceContainerVm InterfaceVmFactory(PLCInterfaceData plcInterface, DeviceOptions deviceOptions)
        {
            PLCInterfaceContainerVm vm = new()
            {
                ListPLCInterfaceTypes = PLCInterfaceTypes,
                SelectedPLCInterfaceType =
                    PLCInterfaceTypes.FirstOrDefault(t => t.Type.Equals(plcInterface.Type))
            };

            switch (plcInterface.Type)
            {
                case nameof(DeviceOptions.PLC_Serial):
                {
                        vm.ActivePLCInterfaceVm = new PLC_SerialInterfaceVm 
                        { 
                            PLCInterface = plcInterface,
                            ReferenceType = deviceOptions.PLC_Serial
                        };
                    break;
                }
                case nameof(DeviceOptions.PLC_Tcp):
                {
                        vm.ActivePLCInterfaceVm = new PLC_TCPInterfaceVm 
                        {
                            PLCInterface = plcInterface,
                            ReferenceType = deviceOptions.PLC_Tcp 
                        };
                    break;
                }                
                case nameof(DeviceOptions.Vn_14XX):
                {
                    vm.ActivePLCInterfaceVm = new PLC_Vn14XXInterfaceVm 
                    { 
                        PLCInterface = plcInterface,
                        ReferenceType = deviceOptions.Vn_14XX
                    };
                    break;
                }
                case nameof(DeviceOptions.Vn_Keypad):
                {
                    vm.ActivePLCInterfaceVm = new PLC_VnKeypadInterfaceVm 
                    { 
                        PLCInterface = plcInterface,
                        ReferenceType = deviceOptions.Vn_Keypad    
                    };
                    break;
                }
                case nameof(DeviceOptions.Vn_1500SCCS):
                {
                    vm.ActivePLCInterfaceVm = new PLC_Vn1500SCCSInterfaceVm 
                    { 
                        PLCInterface = plcInterface,
                        ReferenceType = deviceOptions.Vn_1500SCCS
                    };
                    break;
                }
            }

            return vm;
        }

        /// <summary>
        /// Releases service resources and clears the connection state. Setting IsPLCEnable to false
        /// starts no fetch. Rows are detached before the collection is cleared.
        /// </summary>
        protected override void OnLogout()
        {
            _plcService?.ClearResources();
            IsConnected = false;
            IsPLCEnable = false;
            PlcContainerVms?.ToList().ForEach(v => v.PropertyChanged -= Vm_PropertyChanged);
            PlcContainerVms?.Clear();
        }

        /// <summary>
        /// Points to the installation page on the server named by GlobalState.LoggedInServer, over
        /// plain HTTP.
        /// </summary>
        public string NavigationURI => $"http://{GlobalState.LoggedInServer}/DownloadInstall.html";

        public override async void Init(UserSettingsModel userSettings)
        {
            // Without local settings the page keeps its current values and takes no snapshot.
            if (userSettings?.LocalSettings == null)
            {
                return;
            }
            
            IsEditUser = false;
            UserName = userSettings.LocalSettings.PLCUserName;
            Password = userSettings.LocalSettings.PLCPassword;
            // A stored true here starts a fetch of interfaces immediately.
            IsPLCEnable = userSettings.LocalSettings.IsEnable;
            IsSendToAllClient = userSettings.LocalSettings.IsSendToAllClient;
            // A value loaded from settings is not a user change, so the flag is cleared. The
            // property is raised again to refresh bindings.
            _isEnableChanged = false;
            RaisePropertyChanged(nameof(IsPLCEnable));

            // Send changes to service
            _plcService?.SendToAllClient(IsSendToAllClient);

            UpdateClonedObject();

            // The service connects only when enabling is on, authorization allows user settings
            // and a user is logged in.
            if (CanConnectToPLCService())
            {
                await _plcService?.Connect();
            }
        }

        private bool CanConnectToPLCService()
        {
            return IsPLCEnable && IsEnabled && _authService.IsLoggedIn;
        }

        private void ValidateAuthZ(bool state)
        {
            IsEnabled = _authZService.AllowUserSettings;
            // Sending to all monitors requires both controlled-monitor permission for MonitorId
            // and an Enterprise license tier.
            AllowSendToAllMonitors = _authZService.AllowControlledMonitors(MonitorId) &&
                                     _authZService.LicenseInfo.Tier == LicenseTier.Enterprise;
            IsLicensed = _authZService.LicAllowKeypadandPLC;
        }

        /// <summary>
        /// Cloned is the baseline that IsDirty, Reset and the final check in Save all compare
        /// against.
        /// </summary>
        protected override void UpdateClonedObject()
        {
            // Deep copy through Json.NET. JsonIgnore members such as IsConnected keep their
            // defaults in the copy; the enable state is copied into the backing field.
            Cloned = JsonConvert.DeserializeObject<KeypadPLCSettingsVm>(JsonConvert.SerializeObject(this));
            ((KeypadPLCSettingsVm)Cloned)._isPLCEnable = IsPLCEnable;
        }

        /// <summary>
        /// Writes the four local settings fields, then either connects and stores interfaces, or
        /// releases the service when disabled.
        /// </summary>
        public override async void Save(IUserSettingsService userSettingsService)
        {
            if (userSettingsService?.UserSettings?.LocalSettings == null)
            {
                return;
            }
            
            userSettingsService.UserSettings.LocalSettings.PLCUserName = UserName;
            userSettingsService.UserSettings.LocalSettings.PLCPassword = Password;
            userSettingsService.UserSettings.LocalSettings.IsEnable = IsPLCEnable;
            userSettingsService.UserSettings.LocalSettings.IsSendToAllClient = IsSendToAllClient;

            // Send changes to service
            _plcService?.SendToAllClient(IsSendToAllClient);

            if (IsPLCEnable)
            {
                await _plcService?.Connect();
                // Collects the PLCInterface data of each row's active editor. Rows without an
                // editor or without data are skipped.
                var plcInterfaces = PlcContainerVms
                    .Select(v => v?.ActivePLCInterfaceVm?.PLCInterface)
                    .Where(v => v != null).ToList();
                
                _plcService.Save(plcInterfaces);
                // A fresh fetch follows so that the rows reflect what the service stored.
                GetPLCInterfaces();
            }
            else
            {
                _plcService?.ClearResources();
                IsConnected = false;
            }

            // The snapshot is taken and the toggle flag cleared before IsPLCDataChanged is
            // computed. Because GetPLCInterfaces is not awaited, that computation sees the rows as
            // they were before the refetch replaces them.
            UpdateClonedObject();

            _isEnableChanged = false;
            RaisePropertyChanged(nameof(IsPLCEnable));
            userSettingsService.UserSettings.LocalSettings.IsPLCDataChanged =
                ValidatePLCSettings(Cloned as KeypadPLCSettingsVm);
        }

        /// <summary>
        /// Requires an earlier UpdateClonedObject, because Cloned is cast and read without a null
        /// check. Restoring IsPLCEnable as true starts a fetch again.
        /// </summary>
        public override void Reset()
        {
            KeypadPLCSettingsVm serverSettings = Cloned as KeypadPLCSettingsVm;

            IsEditUser = serverSettings.IsEditUser;
            UserName = serverSettings.UserName;
            Password = serverSettings.Password;
            IsPLCEnable = serverSettings.IsPLCEnable;
            IsSendToAllClient = serverSettings.IsSendToAllClient;
            PlcContainerVms?.ToList().ForEach(v => v.PropertyChanged -= Vm_PropertyChanged);
            // A second JSON round trip of the snapshot gives the live rows their own objects, so
            // later edits do not alter Cloned. The new rows are then subscribed and snapshotted.
            PlcContainerVms = JsonConvert.DeserializeObject<KeypadPLCSettingsVm>(JsonConvert.SerializeObject(serverSettings)).PlcContainerVms;
            PlcContainerVms?.ToList().ForEach(v =>
            {
                v.PropertyChanged += Vm_PropertyChanged;
                v.UpdateClonedObject();
            });
        }

        /// <summary>
        /// A null Cloned counts as equal, so the page is not dirty before any snapshot exists.
        /// </summary>
        public override bool IsDirty => !Equals(Cloned as KeypadPLCSettingsVm);

        /// <summary>
        /// IsPLCEnable is not compared directly. A toggle shows up only through _isEnableChanged
        /// inside ValidatePLCSettings.
        /// </summary>
        public bool Equals(KeypadPLCSettingsVm other)
        {
            if (other == null)
            {
                return true;
            }
            
            bool isDeviceOptionDataChanged = ValidatePLCSettings(other);
            
            return IsEditUser == other.IsEditUser &&
                   UserName == other.UserName &&
                   Password == other.Password &&
                   IsSendToAllClient == other.IsSendToAllClient &&
                   !isDeviceOptionDataChanged;
        }

        /// <summary>
        /// Returns whether the interface rows count as changed. Deleted rows are ignored. When
        /// disabled or empty, only the toggle flag decides. Two equal rows, for example both TCP on
        /// port 502, give false. Otherwise, if every row validates, the result is true when any row
        /// is dirty or the toggle is pending. Any invalid row gives false, because the list is
        /// non-empty at that point.
        /// </summary>
        private bool ValidatePLCSettings(KeypadPLCSettingsVm other)
        {
            List < PLCInterfaceContainerVm > plcContainerVms = PlcContainerVms.Where(d => !d.IsDeleted).ToList();
            if (!IsPLCEnable || plcContainerVms.Count == 0)
            {
                return _isEnableChanged;
            }
            
            var vms = plcContainerVms.ToList();
            // Compares each pair of rows once, using each row's Equals.
            for (int index = 0; index < vms.Count; index++)
            {
                for (int j = index + 1; j < vms.Count; j++)
                {
                    if (vms[index].Equals(vms[j]))
                    {
                        return false;
                    }
                }
            }

            return !plcContainerVms.Any(t => !t.Validate())
                ? plcContainerVms.Any(t => t.IsDirty) || _isEnableChanged
                : plcContainerVms.Count == 0;
        }
        #endregion

        #endregion
    }
}
