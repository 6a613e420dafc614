/*
 * Backs a properties panel for one or more selected NvrItem entries and saves edits through
 * INvrService. LoadModel first unloads the previous selection. It then copies either the full NVR
 * details (single selection) or only a shared user name (multiple selection) into bindable
 * properties, and snapshots the editable values with RegisterProp so later edits can be compared
 * against them. Only the first item's PropertyChanged is subscribed, and its NvrStatus changes are
 * mirrored here. Save builds one NvrSaveModel per NVR, and after a successful save
 * ResetChangeStatus makes the current values the new baseline.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.NVR;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.Nvrs
{
    public class NvrPropertiesVm : ChangeNotifier
    {
        #region Constructor

        public NvrPropertiesVm(INvrService nvrService)
        {
            _nvrService = nvrService;
            TrackErrors = true;
        }

        #endregion Constructor

        #region Readonly Properties

        private readonly INvrService _nvrService;

        #endregion Readonly Properties

        /// <summary>
        /// Unsubscribes from the first selected item, then disposes the selected items held in the
        /// array.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (_nvrItemVm != null)
            {
                _nvrItemVm.PropertyChanged -= NvrItem_PropertyChanged;
                _nvrItemVm.Dispose();
            }

            if (_nvrItemVms?.Any() == true)
            {
                foreach (var item in _nvrItemVms)
                {
                    item.Dispose();
                }
            }
        }

        /// <summary>
        /// Null or empty input leaves the view model unloaded with IsMultipleSelected false. With
        /// two or more items, IsMultipleSelected is true, and the first item serves as the
        /// representative whose status is watched and whose user name the others are compared
        /// against.
        /// </summary>
        internal void LoadModel(params NvrItem[] nvrItemVms)
        {
            // Unload runs first so the handler on the previous first item is removed and old
            // change registrations are cleared before RegisterProp adds new ones.
            Unload();

            if (nvrItemVms == null || !nvrItemVms.Any())
            {
                IsMultipleSelected = false;
                return;
            }

            IsLoaded = true;
            IsMultipleSelected = nvrItemVms.Length > 1;
            _nvrItemVms = nvrItemVms;
            _nvrItemVm = nvrItemVms[0];

            if (IsMultipleSelected)
            {
                HandleMultiSelection();
            }
            else
            {
                HandleSingleSelection(_nvrItemVm);
            }

            // Registration must follow the Handle* call, because each RegisterProp lambda captures
            // the value present at that moment as its baseline.
            RegisterProp();
        }

        /// <summary>
        /// Unsubscribes before nulling the references; otherwise the old item would keep pushing
        /// NvrStatus updates into this instance.
        /// </summary>
        public void Unload()
        {
            IsLoaded = false;

            if (_nvrItemVm != null)
                _nvrItemVm.PropertyChanged -= NvrItem_PropertyChanged;

            _nvrItemVm = null;
            _nvrItemVms = null;

            ClearRegistries();
            Reset();
        }

        public void Reset() => SetDirty(false);

        #region Private Methods

        private void HandleMultiSelection()
        {
            _nvrItemVm.PropertyChanged += NvrItem_PropertyChanged;

            EnableUserName = false;
            // Shows the user name only when every selected NVR has the same one. For example,
            // three NVRs all using "admin" show "admin", while "admin", "admin", "ops" show an
            // empty box.
            UserName = _nvrItemVms.All(k => k.Nvr.Credentials.Username == _nvrItemVm.Nvr.Credentials.Username)
                            ? _nvrItemVm.Nvr.Credentials.Username
                            : string.Empty;
            Password = string.Empty;
        }

        private void HandleSingleSelection(NvrItem nvrItemVm)
        {
            nvrItemVm.PropertyChanged += NvrItem_PropertyChanged;

            NvrStatus = nvrItemVm.NvrStatus;

            Id = nvrItemVm.Nvr.Id;
            Name = nvrItemVm.Nvr.Name;
            NvrType = nvrItemVm.Nvr.ServerType.ToString();
            IpAddress = nvrItemVm.Nvr.EndPoint.Host;
            Port = nvrItemVm.Nvr.EndPoint.Port;
            Secured = nvrItemVm.Nvr.EndPoint.Secured;
            MacAddress = nvrItemVm.Nvr.MacAddress;
            Version = nvrItemVm.Nvr.Version;
            EnableUserName = false;
            UserName = nvrItemVm.Nvr.Credentials.Username;
            Password = string.Empty;
        }

        /// <summary>
        /// Only NvrStatus is mirrored. The handler reads _nvrItemVm, which is the object subscribed
        /// in either Handle* method because it is element 0 of the selection.
        /// </summary>
        private void NvrItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(NvrStatus))
                NvrStatus = _nvrItemVm.NvrStatus;
        }

        private void RegisterProp()
        {
            // Name, IpAddress, Port and Secured are tracked only for a single selection. In
            // multi-select mode those fields are not loaded, and Save uses each item's own
            // endpoint and name.
            if (!IsMultipleSelected)
            {
                var name = Name;
                RegisterProp(nameof(Name), () => name != Name);

                var ipAddress = IpAddress;
                // The IP address counts as changed only when it differs from the loaded one and
                // also passes IsValidIpAddress, so an invalid entry does not register as a change.
                RegisterProp(nameof(IpAddress), () => ipAddress != IpAddress && IpAddress.IsValidIpAddress());

                var port = Port;
                RegisterProp(nameof(Port), () => port != Port);

                var secured = Secured;
                RegisterProp(nameof(Secured), () => secured != Secured);
            }

            var userName = UserName;
            RegisterProp(nameof(UserName), () => userName != UserName);

            var password = Password;
            RegisterProp(nameof(Password), () => password != Password);
        }

        /// <summary>
        /// Builds the single-selection save model. Credentials are sent only when EnableUserName is
        /// true, and the password field then holds an HTTP Basic value: UserName "admin" with
        /// Password "pw" gives "Basic YWRtaW46cHc=".
        /// </summary>
        private NvrSaveModel GetModel()
        {
            return new NvrSaveModel()
            {
                Credentials = EnableUserName
                               ? new Credentials { Username = UserName, Password = "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{UserName}:{Password}")) }
                               : null,
                EndPoint = new EndPoint { Host = IpAddress, Port = Port, Secured = Secured },
                Id = Id,
                Name = Name
            };
        }

        #endregion Private Methods

        #region Public Methods

        public async Task Save()
        {
            // In multi-select mode each NVR keeps its own host, port, secured flag, id and name.
            // Only the shared credentials object, or null, is applied to all of them.
            if (IsMultipleSelected)
            {
                var creds = EnableUserName ? new Credentials { Username = UserName, Password = "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{UserName}:{Password}")) } : null;
                bool flag = true;

                foreach (var nvrItemVm in _nvrItemVms)
                {
                    var nvrModel = new NvrSaveModel()
                    {
                        Credentials = creds,
                        EndPoint = new EndPoint { Host = nvrItemVm.IpAddress, Port = nvrItemVm.Nvr.EndPoint.Port, Secured = nvrItemVm.Nvr.EndPoint.Secured },
                        Id = nvrItemVm.Id,
                        Name = nvrItemVm.Name
                    };

                    // flag is AND-ed with each result, so once one save fails it stays false.
                    // ResetChangeStatus runs after each save only while every save so far has
                    // succeeded.
                    flag &= await _nvrService.SaveNvrData(nvrModel);
                    if (flag)
                        ResetChangeStatus();
                }
            }
            else
            {
                var nvrModel = GetModel();

                if (await _nvrService.SaveNvrData(nvrModel))
                    ResetChangeStatus();
            }
        }

        /// <summary>
        /// Clears the old registrations and re-registers after the base reset, so the current
        /// values become the new baseline and the dirty state restarts from false.
        /// </summary>
        public override void ResetChangeStatus()
        {
            ClearRegistries();
            base.ResetChangeStatus();
            RegisterProp();
            SetDirty(false);
        }

        /// <summary>
        /// The error is set when the IP is null or invalid, or when either credential field is
        /// blank. The IpAddress, UserName and Password setters each re-evaluate it after storing
        /// the value.
        /// </summary>
        private void ValidateErrors() =>
            SetError(IpAddress == null || !IpAddress.IsValidIpAddress() || string.IsNullOrWhiteSpace(UserName) || string.IsNullOrWhiteSpace(Password));

        #endregion Public Methods

        #region Public Properties

        public Guid Id { get; set; }

        public bool IsLoaded
        {
            get { return _isLoaded; }
            set { SetProperty(ref _isLoaded, value); }
        }

        public bool IsMultipleSelected
        {
            get { return _isMultipleSelected; }
            set { SetProperty(ref _isMultipleSelected, value); }
        }

        public string NvrType
        {
            get { return _nvrType; }
            set { SetProperty(ref _nvrType, value); }
        }

        public NvrStatus NvrStatus
        {
            get { return _nvrStatus; }
            set { SetProperty(ref _nvrStatus, value); }
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public string IpAddress
        {
            get { return _ipAddress; }
            set
            {
                SetProperty(ref _ipAddress, value);
                ValidateErrors();
            }
        }

        public int Port
        {
            get { return _port; }
            set { SetProperty(ref _port, value); }
        }

        public bool Secured
        {
            get { return _secured; }
            set { SetProperty(ref _secured, value); }
        }

        public string MacAddress
        {
            get { return _macAdress; }
            set { SetProperty(ref _macAdress, value); }
        }

        public string Version
        {
            get { return _version; }
            set { SetProperty(ref _version, value); }
        }

        public bool EnableUserName
        {
            get { return _enableUserName; }
            set { SetProperty(ref _enableUserName, value); }
        }

        public string UserName
        {
            get { return _userName; }
            set {
                SetProperty(ref _userName, value);
                ValidateErrors();
            }
        }

        public string Password
        {
            get { return _password; }
            set { 
                SetProperty(ref _password, value);
                ValidateErrors();
            }
        }

        #endregion Public Properties

        #region Private Properties

        private NvrItem[] _nvrItemVms;
        private NvrItem _nvrItemVm;
        private bool _isLoaded;
        private bool _isMultipleSelected;
        private string _nvrType;
        private NvrStatus _nvrStatus;
        private string _name;
        private string _ipAddress;
        private int _port;
        private bool _secured;
        private string _macAdress;
        private string _version;
        private bool _enableUserName;
        private string _userName;
        private string _password;

        #endregion Private Properties
    }
}
