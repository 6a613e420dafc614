/*
 * Backs the keypad and PLC page of the user settings. Init reads the stored local settings, and
 * LoadPlcInterfaces asks the PLC service for device options and configured interfaces, turning
 * them into one editable row per distinct interface. Each row (PLCInterfaceContainerVm) reports
 * its edits through Vm_PropertyChanged, which recomputes the page's IsDirty. Change detection
 * compares the page with a JSON snapshot taken by UpdateClonedObject, and ValidatePlcSettings adds
 * the _isEnableChanged flag and the rows' own dirty state. Save writes back to LocalSettings,
 * pushes the rows to the service and reloads them, while Reset restores the snapshot. The row view
 * models at the end each wrap one interface record, and the TCP variant adds port handling.
 */
using Newtonsoft.Json;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Dravavik.Common.Contracts;
using Dravavik.Common.Contracts.PLC;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.App.UserSettings;
using Dravavik.Common.Models.PLC;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using DevicePlcInterface = Dravavik.Common.Models.PLC.PLCInterfaceData;

namespace Dravavik.Bootstrapper.ViewModels.UserSettings
{
    public class KeypadPLCSettingsVm : SettingsVmBase
    {
        #region Fields

        private readonly IPLCService _plcService;

        /// <summary>
        /// Interface kinds the connected service offers, built by GetPlcInterfaceTypes during
        /// LoadPlcInterfaces. It stays null until a load has got device options, and every row
        /// receives it as its ListPLCInterfaceTypes.
        /// </summary>
        [JsonIgnore] private List<PLCInterfaceType> _plcInterfaceTypes;
        private bool _isConnected;
        private bool _isEditUser;
        private string _userName;
        private string _password;
        /// <summary>
        /// Set by the IsPLCEnable setter when the new value differs from the old one, and cleared
        /// after Init and Save. ValidatePlcSettings reports it as a change, so toggling the switch
        /// alone makes the page dirty.
        /// </summary>
        private bool _isEnableChanged;
        private bool _isPlcEnable;
        private bool _allowSendToAllMonitors;
        private bool _isSendToAllClient;

        /// <summary>
        /// Fetched from the service once and then reused, because LoadPlcInterfaces only asks while
        /// it is still null.
        /// </summary>
        private DeviceOptions _deviceOptions;
        private ObservableCollection<PLCInterfaceContainerVm> _plcContainerVms = new ObservableCollection<PLCInterfaceContainerVm>();

        private ICommand _reconnectCommand;
        private ICommand _plusCommand;

        #endregion

        #region Constructor

        public KeypadPLCSettingsVm(IPLCService plcService)
        {
            _plcService = plcService;

            // Without a service none of the setup runs, so there is no locale or authorization
            // subscription and no Init, and the instance stays bare.
            if (_plcService != null)
            {
                SubscribeLocaleChange();

                Order = 7;
                IconKey = IconKeys.Keypad;
                Help =
                    "Configure keypads and PLC controllers connected to the local client PC.For first configuration a link to the required service installation is provided.\nAccess to this option can be disabled by user authorization.";
                Header = "key_pad";
                // Each value from the authorization stream makes ValidateAuthZ re-read the
                // permissions; the pushed bool itself is not used.
                GetAuthZStream().Subscribe(ValidateAuthZ);
                Init();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// A connection at start-up needs all three: the PLC switch on, the page enabled by
        /// authorization, and a logged-in user.
        /// </summary>
        private bool CanConnectToPlcService()
        {
            return IsPLCEnable && IsEnabled && _authService.IsLoggedIn;
        }

        private void ValidateAuthZ(bool state)
        {
            IsEnabled = _authZService.AllowUserSettings;
            var allowSendToAll = _authZService.AllowSendToAll && _authZService.LicenseInfo.Tier == LicenseTier.Enterprise;
            // Send-to-all is kept only if already on and still allowed (AllowSendToAll plus the
            // Enterprise tier). It is cleared here, never switched on.
            IsSendToAllClient = allowSendToAll && IsSendToAllClient;
            AllowSendToAllMonitors = allowSendToAll;
            IsLicensed = _authZService.LicAllowKeypadandPLC;
        }

        #endregion

        #region Properties

        [JsonIgnore]
        public bool IsConnected
        {
            get => _isConnected;
            set => SetProperty(ref _isConnected, value);
        }

        [JsonProperty]
        public bool IsEditUser
        {
            get => _isEditUser;
            set => SetProperty(ref _isEditUser, value);
        }

        [JsonProperty]
        public string UserName
        {
            get => _userName;
            set => SetProperty(ref _userName, value);
        }

        [JsonProperty]
        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        [JsonIgnore]
        public bool IsPLCEnable
        {
            get => _isPlcEnable;
            set
            {
                // Computed before SetProperty, because afterwards old and new would be equal.
                // Setting the same value again clears the flag.
                _isEnableChanged = value != _isPlcEnable;
                // The callback runs only on an actual change, so only a switch from off to on
                // starts a load. Switching off leaves the rows as they are.
                SetProperty(ref _isPlcEnable, value, () =>
                {
                    if (_isPlcEnable)
                    {
                        LoadPlcInterfaces();
                    }
                });
            }
        }

        [JsonIgnore]
        public bool AllowSendToAllMonitors
        {
            get => _allowSendToAllMonitors;
            set => SetProperty(ref _allowSendToAllMonitors, value);
        }

        [JsonProperty]
        public bool IsSendToAllClient
        {
            get => _isSendToAllClient;
            set => SetProperty(ref _isSendToAllClient, value);
        }

        public DeviceOptions DeviceOptions
        {
            get => _deviceOptions;
            set => SetProperty(ref _deviceOptions, value);
        }

        /// <summary>
        /// Collects the interface kinds present in the options in a fixed order (serial, TCP, 14XX,
        /// 1500SCCS, keypad) and stamps each with its Type string, writing into the passed objects.
        /// TransformDeviceOptionData and InterfaceVmFactory later match on these strings. Null
        /// options give an empty list, and null members are skipped.
        /// </summary>
        public List<PLCInterfaceType> GetPlcInterfaceTypes(DeviceOptions deviceOptions)
        {
            var plcInterfaceTypes = new List<PLCInterfaceType>();
            if (deviceOptions == null)
            {
                return plcInterfaceTypes;
            }

            if (deviceOptions.PLC_Serial != null)
            {
                deviceOptions.PLC_Serial.Type = "PLC_Serial";
                plcInterfaceTypes.Add(deviceOptions.PLC_Serial);
            }

            if (deviceOptions.PLC_Tcp != null)
            {
                deviceOptions.PLC_Tcp.Type = "PLC_Tcp";
                plcInterfaceTypes.Add(deviceOptions.PLC_Tcp);
            }

            if (deviceOptions.Vn_14XX != null)
            {
                deviceOptions.Vn_14XX.Type = "Vn_14XX";
                plcInterfaceTypes.Add(deviceOptions.Vn_14XX);
            }

            if (deviceOptions.Vn_1500SCCS != null)
            {
                deviceOptions.Vn_1500SCCS.Type = "Vn_1500SCCS";
                plcInterfaceTypes.Add(deviceOptions.Vn_1500SCCS);
            }

            if (deviceOptions.Vn_Keypad != null)
            {
                deviceOptions.Vn_Keypad.Type = "Vn_Keypad";
                plcInterfaceTypes.Add(deviceOptions.Vn_Keypad);
            }

            return plcInterfaceTypes;
        }

        public ObservableCollection<PLCInterfaceContainerVm> PlcContainerVms
        {
            get => _plcContainerVms;
            set => SetProperty(ref _plcContainerVms, value);
        }

        [JsonIgnore]
        public ICommand ReconnectCommand => _reconnectCommand ?? (_reconnectCommand = new DelegateCommand(Reconnect));

        private void Reconnect()
        {
            LoadPlcInterfaces();
        }

        [JsonIgnore]
        public ICommand PlusCommand => _plusCommand ?? (_plusCommand = new DelegateCommand(Plus).ObservesCanExecute(() => IsConnected));

        private void Plus()
        {
            if (!IsConnected)
            {
                return;
            }

            // Adding is refused while any row that is not deleted fails validation.
            if (PlcContainerVms.Any(t => !t.IsDeleted && !t.Validate()))
            {
                return;
            }

            // The new row shares the page's type list and takes its snapshot before it joins the
            // collection.
            var vm = new PLCInterfaceContainerVm { ListPLCInterfaceTypes = _plcInterfaceTypes };
            vm.PropertyChanged += Vm_PropertyChanged;
            vm.UpdateClonedObject();
            PlcContainerVms.Add(vm);
            RaisePropertyChanged(nameof(PlcContainerVms));
        }

        /// <summary>
        /// Declared async void, so callers do not wait for it. Every exception is swallowed here,
        /// cancellation included, so a failure stops the load where it is and the spinner is still
        /// hidden.
        /// </summary>
        private async void LoadPlcInterfaces()
        {
            try
            {
                ShowProgressSpinner();

                // A null result ends the load with IsConnected unchanged, and the finally block
                // still hides the spinner.
                DeviceOptions ??= await _plcService.GetDeviceOptions();
                if (DeviceOptions == null)
                {
                    return;
                }

                IsConnected = true;

                _plcInterfaceTypes = GetPlcInterfaceTypes(_deviceOptions);

                var plcInterfaces = await _plcService.GetInterfaceData();
                // A null or empty answer keeps the current rows; only a non-empty one replaces
                // them.
                if (plcInterfaces != null && plcInterfaces.Any())
                {
                    // Handlers are removed before clearing so that discarded rows no longer reach
                    // Vm_PropertyChanged.
                    PlcContainerVms?.ToList().ForEach(v => v.PropertyChanged -= Vm_PropertyChanged);
                    PlcContainerVms?.Clear();

                    // Null records are dropped, the rest are grouped by Type, and
                    // TransformDeviceOptionData deduplicates each group. For example, three
                    // PLC_Tcp records on ports 502, 502 and 503 become two rows.
                    var plcInterfaceVms = plcInterfaces
                        .Where(v => v != null)
                        .GroupBy(v => v.Type)
                        .SelectMany(v => TransformDeviceOptionData(v.ToList()))
                        .ToList();

                    PlcContainerVms = new ObservableCollection<PLCInterfaceContainerVm>(plcInterfaceVms);
                }

                // The loaded rows become the new baseline for change detection.
                UpdateClonedObject();
            }
            catch (Exception ex) when (ex is TaskCanceledException || ex is OperationCanceledException)
            {
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                HideProgressSpinner();
            }
        }

        /// <summary>
        /// Keeps one record per device key, and the first record seen wins. TCP and 1500SCCS
        /// records are keyed by Tcp.Port, serial and 14XX by the Serial value. Keypad records are
        /// keyed by Usb.Port, dropping port 0 and any port not listed in the service's keypad
        /// options, and there are none at all without keypad options. An unknown type yields no
        /// rows. Each kept record is wrapped by InterfaceVmFactory, wired to Vm_PropertyChanged and
        /// given its snapshot.
        /// </summary>
        private List<PLCInterfaceContainerVm> TransformDeviceOptionData(List<DevicePlcInterface> plcInterfaces)
        {
            if (!plcInterfaces.Any())
            {
                return new List<PLCInterfaceContainerVm>();
            }

            var list = new List<DevicePlcInterface>();
            switch (plcInterfaces.FirstOrDefault()?.Type)
            {
                case "Vn_1500SCCS":
                case "PLC_Tcp":
                    list = plcInterfaces.GroupBy(v => v.Tcp.Port).Select(v => v.First()).ToList();
                    break;
                case "Vn_Keypad":
                    var vnKeypad = (VnKeypad)_plcInterfaceTypes.FirstOrDefault(d => d.Type == "Vn_Keypad");
                    if (vnKeypad == null)
                    {
                        break;
                    }
                    // With option ports 1 and 2 and records on ports 0, 2, 2 and 3, a single row
                    // for port 2 remains.
                    list = plcInterfaces.GroupBy(v => v.Usb.Port).Where(p => p.Key != 0 && vnKeypad.Usb.Port.Contains(p.Key)).Select(v => v.First()).ToList();
                    break;
                case "PLC_Serial":
                case "Vn_14XX":
                    list = plcInterfaces.GroupBy(v => v.Serial).Select(v => v.First()).ToList();
                    break;
            }

            return list.Select(v =>
            {
                var data = InterfaceVmFactory(v, _deviceOptions);
                data.PropertyChanged += Vm_PropertyChanged;
                data.UpdateClonedObject();
                return data;
            }).ToList();
        }

        /// <summary>
        /// Any row's change recomputes the page flag from all rows, so one dirty row is enough.
        /// Once no row reports IsDirty, the page flag falls back to false.
        /// </summary>
        private void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            IsDirty = PlcContainerVms?.Any(v => v.IsDirty) == true;
            RaisePropertyChanged(nameof(PlcContainerVms));
        }

        /// <summary>
        /// The row's selected type is the option object whose Type string matches the record's. The
        /// active view model is chosen by the same string and given the matching option object as
        /// ReferenceType. For an unknown type the container keeps its own ActivePLCInterfaceVm.
        /// </summary>
        private PLCInterfaceContainerVm InterfaceVmFactory(DevicePlcInterface plcInterface, DeviceOptions deviceOptions)
        {
            var container = new PLCInterfaceContainerVm
            {
                ListPLCInterfaceTypes = _plcInterfaceTypes,
                SelectedPLCInterfaceType = _plcInterfaceTypes.FirstOrDefault(t => t.Type.Equals(plcInterface.Type))
            };
            container.ActivePLCInterfaceVm = plcInterface.Type switch
            {
                "PLC_Serial" => new PLC_SerialInterfaceVm { PLCInterface = plcInterface, ReferenceType = deviceOptions.PLC_Serial },
                "PLC_Tcp" => new PLC_TCPInterfaceVm { PLCInterface = plcInterface, ReferenceType = deviceOptions.PLC_Tcp },
                "Vn_14XX" => new PLC_Vn14XXInterfaceVm { PLCInterface = plcInterface, ReferenceType = deviceOptions.Vn_14XX },
                "Vn_Keypad" => new PLC_VnKeypadInterfaceVm { PLCInterface = plcInterface, ReferenceType = deviceOptions.Vn_Keypad },
                "Vn_1500SCCS" => new PLC_Vn1500SCCSInterfaceVm { PLCInterface = plcInterface, ReferenceType = deviceOptions.Vn_1500SCCS },
                _ => container.ActivePLCInterfaceVm
            };
            return container;
        }

        /// <summary>
        /// Drops the service resources and empties the page. Turning IsPLCEnable off here starts no
        /// load, but it does set _isEnableChanged if the switch was on.
        /// </summary>
        protected override void OnLogout()
        {
            _plcService?.ClearResources();
            IsConnected = false;
            IsPLCEnable = false;
            PlcContainerVms?.ToList().ForEach(v => v.PropertyChanged -= Vm_PropertyChanged);
            PlcContainerVms?.Clear();
        }

        #endregion

        #region Vm Overrides

        public string NavigationURI => $"http://{GlobalState.LoggedInServer}/DownloadInstall.html";

        /// <summary>
        /// Loads the stored values into the page; a null LocalSettings leaves everything untouched.
        /// Setting IsPLCEnable to true also starts LoadPlcInterfaces. The flag is cleared
        /// afterwards so that loaded values do not count as a user change, and the snapshot is
        /// taken before connecting. Declared async void, so callers do not wait for Connect, and
        /// its failures are swallowed.
        /// </summary>
        public override async void Init(UserSettingsModel userSettings)
        {
            try
            {
                if (userSettings?.LocalSettings == null)
                {
                    return;
                }

                IsEditUser = false;
                UserName = userSettings.LocalSettings.PLCUserName;
                Password = userSettings.LocalSettings.PLCPassword;
                IsPLCEnable = userSettings.LocalSettings.IsEnable;
                IsSendToAllClient = userSettings.LocalSettings.IsSendToAllClient;
                _isEnableChanged = false;
                RaisePropertyChanged(nameof(IsPLCEnable));
                _plcService?.SendToAllClient(IsSendToAllClient);
                UpdateClonedObject();

                if (CanConnectToPlcService() && _plcService != null)
                {
                    await _plcService.Connect();
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        protected override void UpdateClonedObject()
        {
            // The snapshot is a JSON round trip, so [JsonIgnore] members such as IsConnected,
            // IsPLCEnable and AllowSendToAllMonitors are not carried over. AllowSendToAllMonitors
            // and IsPLCEnable are copied by hand.
            var cloned = JsonConvert.DeserializeObject<KeypadPLCSettingsVm>(JsonConvert.SerializeObject(this));
            cloned.AllowSendToAllMonitors = AllowSendToAllMonitors;
            cloned._isPlcEnable = IsPLCEnable;
            Cloned = cloned;
            // Rows keep their own baselines, and these are refreshed here along with the page's.
            PlcContainerVms?.ToList().ForEach(v => v.UpdateClonedObject());
        }

        /// <summary>
        /// Writes the page into LocalSettings first and then talks to the service. When enabled it
        /// connects, hands over the interface record of every row that has one, and reloads; when
        /// disabled it drops the service resources. Exceptions are swallowed, so a failed connect
        /// skips everything after it, including the new snapshot.
        /// </summary>
        public override async void Save(IUserSettingsService userSettingsService)
        {
            try
            {
                if (userSettingsService?.UserSettings?.LocalSettings == null)
                {
                    return;
                }

                userSettingsService.UserSettings.LocalSettings.PLCUserName = UserName;
                userSettingsService.UserSettings.LocalSettings.PLCPassword = Password;
                userSettingsService.UserSettings.LocalSettings.IsEnable = IsPLCEnable;
                userSettingsService.UserSettings.LocalSettings.IsSendToAllClient = IsSendToAllClient;
                _plcService?.SendToAllClient(IsSendToAllClient);
                if (IsPLCEnable && _plcService != null)
                {
                    await _plcService.Connect();
                    var plcInterfaces = PlcContainerVms?
                        .Select(v => v?.ActivePLCInterfaceVm?.PLCInterface)
                        .Where(v => v != null)
                        .ToList();

                    _plcService.Save(plcInterfaces);

                    // Not awaited, so the reload runs on while Save continues with the snapshot
                    // below.
                    LoadPlcInterfaces();
                }
                else
                {
                    _plcService?.ClearResources();
                    IsConnected = false;
                }

                // Computed before the snapshot and _isEnableChanged are reset, since both feed
                // ValidatePlcSettings and the same check afterwards would see the reset flag.
                var isPlcDataChanged = ValidatePlcSettings(Cloned as KeypadPLCSettingsVm);
                UpdateClonedObject();
                _isEnableChanged = false;
                RaisePropertyChanged(nameof(IsPLCEnable));
                userSettingsService.UserSettings.LocalSettings.IsPLCDataChanged = isPlcDataChanged;
                IsDirty = false;
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Restores the fields from the snapshot. Restoring IsPLCEnable from false to true starts a
        /// load, and _isEnableChanged follows that restore.
        /// </summary>
        public override void Reset()
        {
            var cloned = Cloned as KeypadPLCSettingsVm;
            IsEditUser = cloned.IsEditUser;
            UserName = cloned.UserName;
            Password = cloned.Password;
            IsPLCEnable = cloned.IsPLCEnable;
            IsSendToAllClient = cloned.IsSendToAllClient;
            PlcContainerVms?.ToList().ForEach(v => v.PropertyChanged -= Vm_PropertyChanged);
            // The handlers move from the current rows to the snapshot's rows, which become the
            // live ones.
            PlcContainerVms = cloned.PlcContainerVms;
            PlcContainerVms?.ToList().ForEach(v => v.PropertyChanged += Vm_PropertyChanged);
            // The restored rows are the snapshot's own: a new snapshot gives each row its baseline
            // and the page a copy of its own, so later edits mark the page dirty.
            UpdateClonedObject();
        }

        /// <summary>
        /// The page is dirty when it no longer equals its snapshot under Equals.
        /// </summary>
        public override bool IsDirtyVm()
        {
            return !Equals(Cloned as KeypadPLCSettingsVm);
        }

        #endregion

        #region IEquatable

        /// <summary>
        /// A null other counts as equal. Otherwise the four stored fields must match and
        /// ValidatePlcSettings must report no change. That row comparison is drawn from this page's
        /// own rows and _isEnableChanged, not from other.
        /// </summary>
        public bool Equals(KeypadPLCSettingsVm other)
        {
            if (other == null)
            {
                return true;
            }

            var validatePlcSettings = ValidatePlcSettings(other);

            return IsEditUser == other.IsEditUser && UserName == other.UserName &&
                   Password == other.Password && IsSendToAllClient == other.IsSendToAllClient && !validatePlcSettings;
        }

        /// <summary>
        /// Answers whether the rows or the switch changed, using only this page's state. When
        /// disabled, or with no live rows, only the switch flag counts. Two equal live rows, or any
        /// row failing Validate, make it report false; otherwise it is true when any row is dirty
        /// or the switch changed. For example, enabled with valid TCP rows on 502 and 503 and one
        /// of them edited gives true, while both on 502 gives false.
        /// </summary>
        private bool ValidatePlcSettings(KeypadPLCSettingsVm other)
        {
            var containers = PlcContainerVms.Where(d => !d.IsDeleted).ToList();
            if (!IsPLCEnable || containers.Count == 0)
            {
                return _isEnableChanged;
            }

            for (int i = 0; i < containers.Count; i++)
            {
                for (int j = i + 1; j < containers.Count; j++)
                {
                    if (containers[i].Equals(containers[j]))
                    {
                        return false;
                    }
                }
            }

            if (!containers.Any(t => !t.Validate()))
            {
                return containers.Any(t => t.IsDirty) || _isEnableChanged;
            }
            // The list is non-empty at this point, so an invalid row gives false.
            return containers.Count == 0;
        }

        #endregion
    }

    /// <summary>
    /// Base for one row's interface record. Clone shares member references, Equals treats null as
    /// equal and otherwise defers to the record's own Equals, and Validate accepts everything.
    /// </summary>
    public class PLCInterfaceVm : LocaleVm, ICloneable, IEquatable<PLCInterfaceVm>
    {
        private DevicePlcInterface _plcInterface;

        public DevicePlcInterface PLCInterface
        {
            get => _plcInterface;
            set => SetProperty(ref _plcInterface, value);
        }

        public virtual object Clone()
        {
            return MemberwiseClone();
        }

        public virtual bool Equals(PLCInterfaceVm other)
        {
            if (other == null)
            {
                return true;
            }
            return PLCInterface.Equals(other.PLCInterface);
        }

        public virtual bool Validate()
        {
            return true;
        }
    }

    /// <summary>
    /// ReferenceType is the option object for this interface kind, set by InterfaceVmFactory; the
    /// TCP variant reads its minimum port.
    /// </summary>
    public class PLCInterfaceVm<T> : PLCInterfaceVm where T : PLCInterfaceType
    {
        public T ReferenceType { get; set; }
    }

    public class PLC_TCPInterfaceVm : PLCInterfaceVm<PLCTcp>
    {
        /// <summary>
        /// Not serialized, because the value lives in PLCInterface.Tcp.Port.
        /// </summary>
        [JsonIgnore]
        public int Port
        {
            get
            {
                // The getter writes: a port of 0 is replaced by ReferenceType's MinPort on read,
                // so with a MinPort of 1024 a port of 0 becomes 1024. With no record or no Tcp
                // part the comparison is false and 0 is returned.
                if (PLCInterface?.Tcp?.Port == 0)
                {
                    PLCInterface.Tcp.Port = ReferenceType.Tcp.MinPort;
                }

                return PLCInterface?.Tcp?.Port ?? 0;
            }
            set
            {
                // Writes and notifies only when there is a Tcp part to hold the value.
                if (PLCInterface?.Tcp != null)
                {
                    PLCInterface.Tcp.Port = value;
                    RaisePropertyChanged(nameof(Port));
                }
            }
        }

        public override object Clone()
        {
            // The JSON round trip gives the copy new instances of whatever is serialized, unlike
            // the base MemberwiseClone.
            return JsonConvert.DeserializeObject<PLC_TCPInterfaceVm>(JsonConvert.SerializeObject(this));
        }

        /// <summary>
        /// Unlike the base, null counts as unequal, and so does any other row kind. Two TCP rows
        /// are equal when their ports match, and reading Port may first fill 0 ports from MinPort.
        /// </summary>
        public override bool Equals(PLCInterfaceVm other)
        {
            if (other == null)
            {
                return false;
            }

            if (other is not PLC_TCPInterfaceVm plcTcpInterface)
            {
                return false;
            }
            return Port.Equals(plcTcpInterface.Port);
        }

        /// <summary>
        /// A missing record also reads as Port 0, so the first test alone already rejects it.
        /// </summary>
        public override bool Validate()
        {
            if (Port <= 0 || PLCInterface == null)
            {
                return false;
            }

            return true;
        }
    }
}
