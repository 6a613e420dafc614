/*
 * Drives a dialog that changes an NVR's credentials and the settings of one of its physical
 * network interfaces. LoadModel resets state, disposes the previous interface view models and
 * fills the user name. It then fetches the interfaces from INvrService, wraps each in a
 * NetworkInterfaceVm with its own change tracking, and snapshots this dialog's fields.
 * CanSaveNvrRemoteSetting gates the save command and is re-checked on the observed property
 * changes. SaveNvrRemoteSetting sends the credential patch and/or the selected interface's
 * settings and, when they succeed, closes the dialog through CancelCommand, which the owner
 * assigns.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.Extensions;
using AdvancedSettings = Dravavik.Configuration.ViewModels.NetworkDevices.CamerasAndDevices.AdvancedSettings;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.Nvrs
{
    public class NvrRemoteSettingsDialogVm : ChangeNotifier
    {
        #region Constructor

        public NvrRemoteSettingsDialogVm(INvrService nvrService)
        {
            _nvrService = nvrService;
        }

        #endregion Constructor

        #region Readonly Properties

        private readonly INvrService _nvrService;

        #endregion Readonly Properties

        #region Properties

        public ObservableCollection<AdvancedSettings.NetworkInterfaceVm> NetworkInterfaceCol
        {
            get { return _networkInterfaceCol; }
            set { SetProperty(ref _networkInterfaceCol, value); }
        }

        public AdvancedSettings.NetworkInterfaceVm SelectedNWInterfaceVm
        {
            get { return _selectedNWInterfaceVm; }
            set { SetProperty(ref _selectedNWInterfaceVm, value); }
        }

        public bool EnablePasswords
        {
            get { return _enablePasswords; }
            set { SetProperty(ref _enablePasswords, value); }
        }

        public string UserName
        {
            get { return _userName; }
            set { SetProperty(ref _userName, value); }
        }

        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }

        public string CnfPassword
        {
            get { return _cnfPassword; }
            set { SetProperty(ref _cnfPassword, value); }
        }

        /// <summary>
        /// Created lazily on first read. ObservesProperty re-evaluates CanSaveNvrRemoteSetting
        /// whenever any listed property raises a change, including HasError and IsDirty on the
        /// currently selected interface.
        /// </summary>
        public DelegateCommand SaveNvrRemoteSettingCommand
        {
            get
            {
                return _saveNvrRemoteSettingCommand ??
                    (_saveNvrRemoteSettingCommand = new DelegateCommand(SaveNvrRemoteSetting, CanSaveNvrRemoteSetting)
                    .ObservesProperty(() => IsDirty)
                    .ObservesProperty(() => EnablePasswords)
                    .ObservesProperty(() => Password)
                    .ObservesProperty(() => CnfPassword)
                    .ObservesProperty(() => IsEnabled)
                    .ObservesProperty(() => SelectedNWInterfaceVm.HasError)
                    .ObservesProperty(() => SelectedNWInterfaceVm.IsDirty)
                    );
            }
        }


        public ICommand CancelCommand { get; set; }
        #endregion Properties

        #region Methods

        /// <summary>
        /// NetworkInterfaceCol starts as an empty collection at declaration, so the loop runs
        /// without a null check on the collection itself.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            foreach (var item in NetworkInterfaceCol)
            {
                item?.Dispose();
            }

            SelectedNWInterfaceVm?.Dispose();
            _nvrItem?.Dispose();
        }

        /// <summary>
        /// Runs as async void, so callers cannot await it, and any exception, including a failed
        /// interface fetch, ends in the empty catch.
        /// </summary>
        internal async void LoadModel(NvrItem selectedItem)
        {
            try
            {
                ClearRegistries();
                ResetChangeStatus();
                // Each old interface goes to RegisterObject with true before it is disposed, the
                // counterpart of the false used when LoadNetworkInterfaces creates it.
                foreach (var item in NetworkInterfaceCol)
                {
                    RegisterObject(item, true);
                    item?.Dispose();
                }

                NetworkInterfaceCol.Clear();

                // A null selection leaves the dialog with an empty interface list and no new
                // registrations.
                if (selectedItem != null)
                {
                    _nvrItem = selectedItem;

                    EnablePasswords = false;
                    UserName = _nvrItem.Nvr.Credentials.Username;
                    Password = string.Empty;
                    CnfPassword = string.Empty;

                    IsEnabled = false;  // Network Interface Disable

                    // The first returned interface becomes the selection; a null or empty result
                    // adds no interfaces.
                    var networkInterfaces = await _nvrService.NvrPhysicalNetworkInterfaces(_nvrItem.Nvr.Id);
                    if (networkInterfaces != null && networkInterfaces.Any())
                    {
                        NetworkInterfaceCol.AddRange(LoadNetworkInterfaces(networkInterfaces));
                        SelectedNWInterfaceVm = NetworkInterfaceCol.FirstOrDefault();
                    }

                    // Runs after the awaited fetch, so the baseline holds EnablePasswords false,
                    // IsEnabled false and the emptied password fields set above.
                    RegisterProp();
                }
            }
            catch (Exception)
            {
            }
        }


        private void RegisterProp()
        {
            var enablePasswords = EnablePasswords;
            RegisterProp(nameof(EnablePasswords), () => enablePasswords != EnablePasswords );
            var isEnabled = IsEnabled;
            RegisterProp(nameof(IsEnabled), () => isEnabled != IsEnabled);
            var password = Password;
            RegisterProp(nameof(Password), () => password != Password);
            var cnfPassword = CnfPassword;
            RegisterProp(nameof(CnfPassword), () => cnfPassword != CnfPassword);
        }

        /// <summary>
        /// Creates one view model per model, in input order. LoadModel copies the returned
        /// collection into the existing NetworkInterfaceCol with AddRange instead of replacing the
        /// property.
        /// </summary>
        public ObservableCollection<AdvancedSettings.NetworkInterfaceVm> LoadNetworkInterfaces(List<Dravavik.Common.Models.Configuration.NetworkInterface> networkInterfaces)
        {
            return new ObservableCollection<AdvancedSettings.NetworkInterfaceVm>(networkInterfaces.Select((v) =>
            {
                var item = new AdvancedSettings.NetworkInterfaceVm();
                item.LoadModel(v);
                // Each edit is judged against the values just loaded, so IsDirty marks a changed
                // interface.
                var (dhcp, ipAddress, subnetBits, gateway) = (item.Dhcp, item.IpAddress, item.SubnetBits, item.Gateway);
                item.RegisterProp(nameof(item.Dhcp), () => dhcp != item.Dhcp);
                item.RegisterProp(nameof(item.IpAddress), () => ipAddress != item.IpAddress);
                item.RegisterProp(nameof(item.SubnetBits), () => subnetBits != item.SubnetBits);
                item.RegisterProp(nameof(item.Gateway), () => gateway != item.Gateway);

                RegisterObject(item, false);
                return item;
            }).ToList());
        }


        /// <summary>
        /// Saving needs at least one of two things. Either the password change is on with non-blank
        /// matching entries, or interface editing is on with an interface selected that has no
        /// errors and has changes.
        /// </summary>
        private bool CanSaveNvrRemoteSetting()
        {
            // For example, with EnablePasswords on, entries "abc" and "abc" enable saving even
            // when no interface changed, while "abc" and "abd" do not.
            return (EnablePasswords && !string.IsNullOrWhiteSpace(Password)
                && !string.IsNullOrWhiteSpace(CnfPassword)
                && Password == CnfPassword) || (IsEnabled == true
                && SelectedNWInterfaceVm != null
                && SelectedNWInterfaceVm.IsDirty && !SelectedNWInterfaceVm.HasError);
        }


        /// <summary>
        /// Either step may run alone, or both may run. saved starts true so a skipped step does not
        /// block closing, and any false result from a performed call keeps the dialog open.
        /// </summary>
        private async void SaveNvrRemoteSetting()
        {
            try
            {
                ShowProgressSpinner();

                var saved = true;
                if (EnablePasswords)
                {
                    var change = new Dravavik.Common.Models.Configuration.ChangeCredentialReqModel()
                    {
                        Credentials = new Dravavik.Common.Models.Credentials()
                        {
                            Username = UserName,
                            Password = $"Basic {Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{UserName}:{Password}"))}"
                        }
                    };

                    saved = await _nvrService.NvrPatchCredentials(change, _nvrItem.Id);
                }

                // Unlike CanSaveNvrRemoteSetting, this check does not look at IsDirty, so whenever
                // IsEnabled is true the selected interface is sent even if it is unchanged.
                if (IsEnabled == true && SelectedNWInterfaceVm != null && !SelectedNWInterfaceVm.HasError)
                {
                    var model = SelectedNWInterfaceVm.GetModelNWI();
                    saved &= await _nvrService.UpdateNvrRemoteSetting(model, _nvrItem.Id);
                }

                // The dialog closes only when the calls succeeded.
                if (saved)
                    CancelCommand.Execute(null);
            }
            catch (Exception)
            {
            }
            finally
            {
                // Placed in finally so the spinner is hidden after success, failure or an
                // exception.
                HideProgressSpinner();
            }
        }

        #endregion Methods

        #region Private Properties

        private NvrItem _nvrItem;
        private AdvancedSettings.NetworkInterfaceVm _selectedNWInterfaceVm;
        private bool _enablePasswords;
        private string _userName;
        private string _password;
        private string _cnfPassword;
        private DelegateCommand _saveNvrRemoteSettingCommand;
        private ObservableCollection<AdvancedSettings.NetworkInterfaceVm> _networkInterfaceCol = new();

        #endregion Private Properties
    }
}
