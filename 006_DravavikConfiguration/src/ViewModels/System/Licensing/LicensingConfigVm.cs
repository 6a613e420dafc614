/*
 * Backs the licensing page of the system configuration: it shows the current license state and the
 * licensed modules, holds the end-user and dealer registration forms, and runs online activation,
 * file-based offline activation and free limited activation. License data comes from the license
 * service: Handle asks it to load extended info, and while the section is selected the
 * LicenseInfoStream subscription calls Load on the UI thread. Load rebuilds the module list and
 * fills the activation fields and child forms. It then registers change tracking, which drives
 * IsDirty and the activation command guards. A single shared DialogVm is set up again before each
 * dialog (dealer info, terms, errors, success), and each command shows the global spinner around
 * its awaited service call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Dravavik.Common.Contracts;
using Dravavik.Common.Extensions;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.UI.Services;
using Dravavik.Common.UI.ViewModels;
using Prism.Commands;
using System.Windows.Forms;
using System.IO;
using Dravavik.Configuration.Helper;
using DialogResult = System.Windows.Forms.DialogResult;
using FileDialog = System.Windows.Forms.FileDialog;
using Dravavik.Common.Services;

namespace Dravavik.Configuration.ViewModels.SystemSettings.Licensing
{
    internal class LicensingConfigVm : ConfigSectionBaseVm
    {
        #region Fields

        /// <summary>
        /// Source of license data and of all activation calls; it is read in Load and called by
        /// every command helper.
        /// </summary>
        private readonly ILicenseService _licenseService;
        /// <summary>
        /// One dialog instance shared by every popup on this page. Each caller overwrites its size,
        /// header, content and commands before showing it, because the previous use leaves its own
        /// values behind.
        /// </summary>
        private DialogVm _confirmationDialogVm;
        /// <summary>
        /// Latest server info from the version stream. It is cached even when the section is not
        /// selected, so a later Load can format the version without waiting for a new emission.
        /// </summary>
        private AppServerInfo _appServerInfo;

        #endregion Fields

        #region DataMembers

        private readonly CompositeDisposable _disposable = [];
        private readonly IFileService _fileService;
        /// <summary>
        /// Cached country list and license info from the last full load. Load with clear=true
        /// reuses them and does not query the service again.
        /// </summary>
        private List<Country> _countries;
        private ExtendedLicenseInfo _extLicInfo;
        public string _licenseDaysLeftMessage;
        private bool _connectedToInternet;
        public string _licenseTypeAndStatus;
        public string _serialNumber;
        public string _issueDate;
        public string _hardwareId;
        public string _licenseTier;
        public string _uppExpirationDate;
        /// <summary>
        /// Module rows bound to the view; Load and OnLogout clear it and refill it.
        /// </summary>
        protected ObservableCollection<LicensingModuleVm> _itemsCollection = [];
        private bool _showGlobalSpinner;
        public string _dravavikVersion;
        private string _licenseUrl;
        private bool _isOnlineFormSelected;
        private bool _isOfflineFormSelected;
        private string _activationKey;
        #endregion

        #region Ctor

        public LicensingConfigVm(ILicenseService licenseService, IAppVersionHandler appVersionHandler, IFileService fileService)
        {
            _licenseService = licenseService;
            _fileService = fileService;
            DisplayName = "Licensing";
            IconKey = ConfigIconKeys.Licensing;
            SectionCategory = SectionCategory.System;
            Order = 3;

            Init();

            // The child forms are created after Init and before the subscriptions and dialog
            // set-up below, because those refer to them (the dialog's initial Content is
            // DealerInfoVm).
            EndUserInfoVm = new EndUserInfoVm();
            DealerInfoVm = new BaseInfoVm();

            // Server info is always stored, but the version text is refreshed only while this
            // section is selected; otherwise Load formats it later.
            _disposable.Add(appVersionHandler.AppServerInfoStream.Subscribe(appServerInfo =>
            {
                _appServerInfo = appServerInfo;
                if (IsSelected)
                {
                    UpdateAppServerInfo();
                }
            }));

            // License updates are moved to the UI thread because Load changes bound properties and
            // the ObservableCollection. Each emission while the section is selected triggers a
            // full reload with the spinner shown.
            _disposable.Add(_licenseService.LicenseInfoStream.ObserveOn(ReactiveUI.RxApp.MainThreadScheduler).Subscribe(LicenseInfo =>
            {
                if (IsSelected)
                {
                    Load(false);
                }
            }));

            _confirmationDialogVm = new DialogVm
            {
                Margin = new global::System.Windows.Thickness(0, 200, 0, 0),
                Width = 500,
                Height = 300,
                Content = DealerInfoVm,
                ShowHeader = true,
                ShowActionButtons = false,
                Header = "dealer_information",
                CancelCommand = new DelegateCommand(() => HideDialog(_confirmationDialogVm)),
                OkCommand = new DelegateCommand(() => HideDialog(_confirmationDialogVm)),
            };
        }

        #endregion

        #region Logout

        /// <summary>
        /// Clears everything shown on the page and the change tracking before the base logout runs,
        /// so nothing from the previous session's license stays visible or counts as dirty.
        /// </summary>
        protected override void OnLogout()
        {
            ShowGlobalSpinner = false;
            ItemsCollection.Clear();

            ClearRegistries();
            ResetChangeStatus();
            base.OnLogout();
        }

        #endregion

        public override void Dispose()
        {
            // Disposing the composite ends both stream subscriptions made in the constructor, so
            // no callbacks reach this view model afterwards.
            _disposable?.Dispose();
            base.Dispose();
        }

        #region UpdateAppServerInfo

        private void UpdateAppServerInfo()
        {
            if (_appServerInfo?.VmsVersion != null)
            {
                // The short form divides Minor by 100 using integer division, so version
                // 4.1205.3.7 shows as "Dravavik 4.12 (4.1205.3.7)". The full four-part version is
                // kept in the parentheses.
                DravavikVersion = $"Dravavik {_appServerInfo.VmsVersion.Major}.{_appServerInfo.VmsVersion.Minor / 100} ({_appServerInfo.VmsVersion.Major}.{_appServerInfo.VmsVersion.Minor}.{_appServerInfo.VmsVersion.Build}.{_appServerInfo.VmsVersion.Revision})";
            }
            else
            {
                DravavikVersion = string.Empty;
            }
        }

        #endregion UpdateAppServerInfo

        #region Handle & Load

        /// <summary>
        /// Each navigation here closes both activation forms. Load is not called directly: the page
        /// refreshes through the LicenseInfoStream subscription when the service publishes new
        /// info.
        /// </summary>
        public override async Task Handle(object metaInfo)
        {
            IsOnlineFormSelected = false;
            IsOfflineFormSelected = false;

            if (IsSelected)
            {
                _licenseService.LoadExtendedLicenseInfo();
            }

            await _auditLogger.Log("ConfigLicensing", "Navigation", "Click", "Clicked to: Licensing");
        }

        /// <summary>
        /// Rebuilds the page from the license service. suppressSpinner=false shows the spinner
        /// until the end; clear=true keeps the cached module list when data is already cached, and
        /// passes clear on to the child forms so they can reset their input.
        /// </summary>
        public void Load(bool suppressSpinner, bool clear = false)
        {
            ShowGlobalSpinner = !suppressSpinner;

            // Change tracking is dropped before the values are refilled, so the loaded values
            // become the new baseline once RegisterProp runs at the end.
            ClearRegistries();
            ResetChangeStatus();

            // The service is queried on a normal load, or on a clear when nothing has been cached
            // yet. For example, Clear on a page already loaded skips this block and leaves the
            // module list as it is.
            if (!clear || _countries == null || _extLicInfo == null)
            {
                _countries = _licenseService.LicenseCountries;
                _extLicInfo = _licenseService.ExtendedLicenseInfo;

                // Each license module is wrapped in its own row view model; a null info or a null
                // module list gives null here, and the list stays empty.
                var modules = _extLicInfo?.Modules?
                            .Select(m =>
                            {
                                var vm = new LicensingModuleVm();
                                vm.LoadModel(m);
                                return vm;
                            })
                            .ToList();
                ItemsCollection.Clear();

                if (modules != null && modules.Any())
                {
                    ItemsCollection.AddRange(modules);

                    // If the SAVVI module is not in use, remove the VASR, VASF and VASIntegration modules from the list
                    var savviStatus = ItemsCollection.FirstOrDefault(v => v.Id == "SAVVI")?.Used;
                    // Only the exact value "No" hides the dependent rows; if SAVVI is missing or
                    // its Used value is null, all rows stay. If a dependent module is absent,
                    // FirstOrDefault gives null and Remove just returns false.
                    if (savviStatus == "No")
                    {
                        var vasrModule = ItemsCollection.FirstOrDefault(v => v.Id == "VASR");
                        var vasfModule = ItemsCollection.FirstOrDefault(v => v.Id == "VASF");
                        var vasIntegrationModule = ItemsCollection.FirstOrDefault(v => v.Id == "VASIntegration");

                        ItemsCollection.Remove(vasrModule);
                        ItemsCollection.Remove(vasfModule);
                        ItemsCollection.Remove(vasIntegrationModule);
                    }
                }
            }

            UpdateAppServerInfo();

            LicenseUrl = "http://www.vendor.example/product-contact/";
            // The key field is emptied on every load, and this empty value is what RegisterProp
            // captures as the unchanged state.
            ActivationKey = string.Empty;

            // Null license info leaves the previous activation fields unchanged, because
            // LoadSystemActivationInfo returns early.
            LoadSystemActivationInfo(_extLicInfo);
            EndUserInfoVm.LoadModel(_countries, _extLicInfo?.RegistrationInfo?.CustomerInfo, clear);
            DealerInfoVm.LoadModel(_extLicInfo?.RegistrationInfo?.Reseller, clear);

            ShowGlobalSpinner = false;
            RegisterProp();
        }

        /// <summary>
        /// Captures the current key as its baseline, so the key counts as changed only when it
        /// differs from what Load left (normally empty). It also registers both child forms, so
        /// their edits count toward this section's IsDirty.
        /// </summary>
        private void RegisterProp()
        {
            var actKey = ActivationKey;
            RegisterProp("ActivationKey", () => ActivationKey != actKey);

            RegisterObject(EndUserInfoVm, false);
            RegisterObject(DealerInfoVm, false);
        }

        #endregion Handle & Load

        #region Reset

        /// <summary>
        /// Change status is reset on the child forms too; otherwise an edited form would keep the
        /// section dirty after a reload or logout.
        /// </summary>
        public override void ResetChangeStatus()
        {
            base.ResetChangeStatus();
            EndUserInfoVm.ResetChangeStatus();
            DealerInfoVm.ResetChangeStatus();
        }

        private void LoadSystemActivationInfo(ExtendedLicenseInfo? extLicInfo)
        {
            if (extLicInfo == null)
            {
                return;
            }

            ConnectedToInternet = extLicInfo.ConnectedToInternet;

            // States other than Expired and Evaluation show the enum name as it is; only those two
            // are localized.
            string statusString = extLicInfo.State.ToString();

            switch (extLicInfo.State)
            {
                case State.Expired:
                    statusString = _localeService.GetLocaleString("expired");
                    break;
                case State.Evaluation:
                    statusString = _localeService.GetLocaleString("evaluation");
                    break;
            }
            // Rounding up counts a partial day as a full day: 2.3 days left gives 3, and 0.5 days
            // past expiry gives 0, still shown as "0 days left". A null expiration date falls back
            // to DateTime.MinValue, which gives a large negative count and no suffix.
            var daysLeft = (int)Math.Ceiling((extLicInfo.ExpirationDate.GetValueOrDefault() - DateTime.Now).TotalDays);
            LicenseTypeAndStatus = statusString + (daysLeft >= 0 ? $" ({daysLeft} {_localeService.GetLocaleString("days_left")})" : string.Empty);

            SerialNumber = extLicInfo.SerialNumber;
            // A missing issue date leaves IssueDate null; dates are formatted day first.
            IssueDate = extLicInfo.IssueDate?.ToString("dd/MM/yyyy");
            HardwareId = extLicInfo.HardwareId;
            LicenseTier = extLicInfo.Tier.ToString();
            // Without a UPP date the localized "no_upp" text is shown instead of a timestamp.
            UppExpirationDate = extLicInfo.UPP == null ? _localeService.GetLocaleString("no_upp") : extLicInfo.UPP.Value.ToString("dd/MM/yyyy, HH:mm:ss");
        }

        #endregion

        #region Properties

        #region Registration Info

        public EndUserInfoVm EndUserInfoVm { get; set; }
        public BaseInfoVm DealerInfoVm { get; set; }

        #endregion Registration Info

        #region System Activation Info

        public string LicenseDaysLeftMessage
        {
            get => _licenseDaysLeftMessage;
            set => SetProperty(ref _licenseDaysLeftMessage, value);
        }

        public bool ConnectedToInternet
        {
            get => _connectedToInternet;
            set => SetProperty(ref _connectedToInternet, value);
        }
        public string LicenseTypeAndStatus
        {
            get => _licenseTypeAndStatus;
            set => SetProperty(ref _licenseTypeAndStatus, value);
        }

        public string SerialNumber
        {
            get => _serialNumber;
            set => SetProperty(ref _serialNumber, value);
        }

        public string IssueDate
        {
            get => _issueDate;
            set => SetProperty(ref _issueDate, value);
        }

        public string HardwareId
        {
            get => _hardwareId;
            set => SetProperty(ref _hardwareId, value);
        }

        public string LicenseTier
        {
            get => _licenseTier;
            set => SetProperty(ref _licenseTier, value);
        }

        public string UppExpirationDate
        {
            get => _uppExpirationDate;
            set => SetProperty(ref _uppExpirationDate, value);
        }

        public ObservableCollection<LicensingModuleVm> ItemsCollection
        {
            get => _itemsCollection;
            set => SetProperty(ref _itemsCollection, value);
        }

        public bool ShowGlobalSpinner
        {
            get => _showGlobalSpinner;
            set => SetProperty(ref _showGlobalSpinner, value);
        }

        public string DravavikVersion
        {
            get => _dravavikVersion;
            set => SetProperty(ref _dravavikVersion, value);
        }

        public string LicenseUrl
        {
            get => _licenseUrl;
            set => SetProperty(ref _licenseUrl, value);
        }

        public bool IsOnlineFormSelected
        {
            get => _isOnlineFormSelected;
            set => SetProperty(ref _isOnlineFormSelected, value);
        }

        public bool IsOfflineFormSelected
        {
            get => _isOfflineFormSelected;
            set => SetProperty(ref _isOfflineFormSelected, value);
        }

        public string ActivationKey
        {
            get => _activationKey;
            set => SetProperty(ref _activationKey, value);
        }

        #endregion System Activation Info

        #endregion Properties

        #region Commands

        /// <summary>
        /// A new command is created on each read; it has no CanExecute, so the buttons are always
        /// enabled. The two form flags are set so that at most one form is shown.
        /// </summary>
        public ICommand OnlineFormCommand => new DelegateCommand(() =>
        {
            IsOnlineFormSelected = true;
            IsOfflineFormSelected = false;
        });

        public ICommand OfflineFormCommand => new DelegateCommand(() =>
        {
            IsOnlineFormSelected = false;
            IsOfflineFormSelected = true;
        });

        public ICommand UploadLicenseFileCommand => new DelegateCommand(BrowseFileDialog);
        public ICommand ClearCommand => new DelegateCommand(Clear);

        #region Core Online Activation Form Command

        private DelegateCommand _activateCommand;

        /// <summary>
        /// Created once and cached, so the property observers are attached only once. CanExecute is
        /// checked again whenever the section's dirty state, the key, or the end-user form's dirty
        /// or error state changes.
        /// </summary>
        public DelegateCommand ActivateCommand => _activateCommand ??= new DelegateCommand(Activate, CanActivate)
            .ObservesProperty(() => IsDirty)
            .ObservesProperty(() => ActivationKey)
            .ObservesProperty(() => EndUserInfoVm.IsDirty)
            .ObservesProperty(() => EndUserInfoVm.HasError);

        #endregion Core Online Activation Form Command

        #region Core Offline Activation Form Commands

        private DelegateCommand _generateRequestFileCommand;

        /// <summary>
        /// Shares CanActivate with online activation, so a request file needs the same filled,
        /// error-free form and a non-blank key.
        /// </summary>
        public DelegateCommand GenerateRequestFileCommand => _generateRequestFileCommand ??= new DelegateCommand(GenerateRequestFile, CanActivate)
            .ObservesProperty(() => IsDirty)
            .ObservesProperty(() => ActivationKey)
            .ObservesProperty(() => EndUserInfoVm.IsDirty)
            .ObservesProperty(() => EndUserInfoVm.HasError);

        #endregion Core Offline Activation Form Commands

        #region Free Limited Version Activation Form Commands

        private DelegateCommand _freeLimitedVersionCommand;

        /// <summary>
        /// Depends only on the end-user form's free-version check, which is checked again when
        /// company name, email or phone changes; no key or dirty state is needed.
        /// </summary>
        public DelegateCommand FreeLimitedVersionCommand => _freeLimitedVersionCommand ??= new DelegateCommand(FreeLimitedVersion, CanHaveFreeVersion)
            .ObservesProperty(() => EndUserInfoVm.CompanyName)
            .ObservesProperty(() => EndUserInfoVm.Email)
            .ObservesProperty(() => EndUserInfoVm.Phone);

        private DelegateCommand _generateFreeLimitedVersionCommand;

        public DelegateCommand GenerateFreeLimitedVersionCommand => _generateFreeLimitedVersionCommand ??= new DelegateCommand(GenerateFreeLimitedVersion, CanHaveFreeVersion)
        .ObservesProperty(() => EndUserInfoVm.CompanyName)
        .ObservesProperty(() => EndUserInfoVm.Email)
        .ObservesProperty(() => EndUserInfoVm.Phone);

        #endregion Free Limited Version Activation Form Commands

        #region Dialogs

        public ICommand ContactMyDealerDialogCommand => new DelegateCommand(ContactMyDealerDialog);
        public ICommand TnCDialogCommand => new DelegateCommand(TnCDialog);

        // show content dialog to display the contact my dealer form
        private void ContactMyDealerDialog()
        {
            // Initial width and height for contact my dealer form
            _confirmationDialogVm.Width = 500;
            // These values match the dialog's constructor set-up, because another dialog may have
            // changed them since.
            _confirmationDialogVm.Height = 300;
            _confirmationDialogVm.Content = DealerInfoVm;
            _confirmationDialogVm.Header = "dealer_information";
            _confirmationDialogVm.CancelCommand = new DelegateCommand(() => HideDialog(_confirmationDialogVm));
            _confirmationDialogVm.OkCommand = new DelegateCommand(() => HideDialog(_confirmationDialogVm));
            ShowDialog(_confirmationDialogVm);
        }

        private void TnCDialog()
        {
            // Initial width and height for TnC form
            _confirmationDialogVm.Width = 600;
            // The terms dialog gets the same OK command as the outer dialog, so confirming inside
            // the terms content closes the shared dialog.
            _confirmationDialogVm.Height = 500;
            _confirmationDialogVm.Header = "terms_and_conditions";
            _confirmationDialogVm.CancelCommand = new DelegateCommand(() => HideDialog(_confirmationDialogVm));
            _confirmationDialogVm.OkCommand = new DelegateCommand(() => HideDialog(_confirmationDialogVm));
            _confirmationDialogVm.Content = new LicenseTncVm
            {
                OkCommand = _confirmationDialogVm.OkCommand
            };
            ShowDialog(_confirmationDialogVm);
        }

        #endregion Dialogs

        #endregion Commands

        #region Command Helper Functions

        /// <summary>
        /// Lets the user pick a license file and send it for offline activation. The audit entry is
        /// written only after a file is chosen, and an error dialog appears only when the result
        /// has an Error; a success shows nothing here.
        /// </summary>
        private async void BrowseFileDialog()
        {
            var openFileDialog = new OpenFileDialog
            {
                InitialDirectory = FileService.GetDownloadsFolderPath(),
                Title = @"Open",
                CheckFileExists = true,
                CheckPathExists = true,
                RestoreDirectory = true,
                Multiselect = false,
            };

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                await AuditOnSave();

                ShowGlobalSpinner = true;
                // The spinner covers only the service call, not the audit write before it.
                var result = await _licenseService.OfflineLicenceActivation(openFileDialog.FileName);
                ShowGlobalSpinner = false;

                if (result.Error != null)
                {
                    // Resource strings are lower case, with "ls_" prepended to the numeric part of the license server error message
                    var msg = _localeService.GetLocaleString("ls_" + result.Error.Message.GetNumericStringFromText());
                    // Resource strings are lower case
                    var code = _localeService.GetLocaleString(result.Error.Code.ToString());
                    // The dialog text is the localized error code, a line break, then the
                    // localized server message.
                    var content = code + "\r\n" + msg;

                    _confirmationDialogVm.Width = 400;
                    _confirmationDialogVm.Height = 350;
                    _confirmationDialogVm.CancelCommand = new DelegateCommand(() => HideDialog(_confirmationDialogVm));
                    _confirmationDialogVm.OkCommand = new DelegateCommand(() => HideDialog(_confirmationDialogVm));
                    _confirmationDialogVm.Header = "Error";
                    _confirmationDialogVm.Content = new AlertVm
                    {
                        Content = content,
                        IsCancelVisible = false
                    };

                    ShowDialog(_confirmationDialogVm);
                }
            }
        }

        /// <summary>
        /// Reloads the page in clear mode with the spinner, reusing cached license data when it
        /// exists.
        /// </summary>
        private void Clear()
        {
            Load(false, true);
        }

        /// <summary>
        /// Online activation and request-file generation need unsaved edits, a non-blank key,
        /// free-version eligibility of the end-user form, and no validation error on that form.
        /// </summary>
        private bool CanActivate()
        {
            return IsDirty && !string.IsNullOrWhiteSpace(ActivationKey) && CanHaveFreeVersion() && !EndUserInfoVm.HasError;
        }

        private bool CanHaveFreeVersion()
        {
            return EndUserInfoVm.CanHaveFreeVersion();
        }

        /// <summary>
        /// Sends both registration forms plus the typed key for online activation. A null result or
        /// code 0 counts as success: the success dialog's OK and Cancel both close it and call
        /// LoginAfterLogout.
        /// </summary>
        private async void Activate()
        {
            await AuditOnSave();

            ShowGlobalSpinner = true;

            var payload = new LicenseActivationPayload
            {
                CustomerInfo = EndUserInfoVm.GetModel(),
                Reseller = DealerInfoVm.GetModel()
            };

            // Copy over the key from the Key field
            payload.CustomerInfo.SerialNumber = ActivationKey;

            // The key is written into the customer model after GetModel, so the value sent is the
            // key field and not whatever the form's model held.
            var activationResult = await _licenseService.OnlineLicenceActivation(payload);

            ShowGlobalSpinner = false;

            // If there's an error                
            if (activationResult != null && activationResult.Code != 0)
            {
                // Resource strings are lower case, with "ls_" prepended to the numeric part of the license server error message
                var msg = _localeService.GetLocaleString("ls_" + activationResult.Message.GetNumericStringFromText());
                // Resource strings are lower case
                var code = _localeService.GetLocaleString(activationResult.Code.ToString());
                var content = code + "\r\n" + msg;

                _confirmationDialogVm.Width = 400;
                _confirmationDialogVm.Height = 250;
                _confirmationDialogVm.CancelCommand = new DelegateCommand(() => HideDialog(_confirmationDialogVm));
                _confirmationDialogVm.OkCommand = new DelegateCommand(() => HideDialog(_confirmationDialogVm));
                _confirmationDialogVm.Header = "Error";
                _confirmationDialogVm.Content = new AlertVm
                {
                    Content = content,
                    IsCancelVisible = false
                };
                ShowDialog(_confirmationDialogVm);
            }
            else
            {
                _confirmationDialogVm.Width = 400;
                _confirmationDialogVm.Height = 250;
                _confirmationDialogVm.Content = new AlertVm
                {
                    Content = "You Have Successfully Activated The System",
                    IsCancelVisible = false
                };
                _confirmationDialogVm.Header = "Success";
                // OK and Cancel share one command, so closing the success dialog in any way starts
                // the re-login.
                _confirmationDialogVm.OkCommand = _confirmationDialogVm.CancelCommand = new DelegateCommand(() =>
                {
                    HideDialog(_confirmationDialogVm);
                    _authService.LoginAfterLogout();
                });
                ShowDialog(_confirmationDialogVm);
            }
        }

        private async Task AuditOnSave()
        {
            await _auditLogger.Log("ConfigLicensing", "Modification", "Update", "License modification attempted");
        }

        /// <summary>
        /// Requests a free limited license online without a key. Any non-null result from the
        /// service is shown in the error dialog; a null result shows nothing.
        /// </summary>
        private async void FreeLimitedVersion()
        {
            await AuditOnSave();
            
            ShowGlobalSpinner = true;

            var payload = new LicenseActivationPayload
            {
                CustomerInfo = EndUserInfoVm.GetModel(),
                Reseller = DealerInfoVm.GetModel()
            };

            var activationResult = await _licenseService.OnlineFreeLicenceActivation(payload);

            ShowGlobalSpinner = false;

            // If there's an error
            if (activationResult != null)
            {
                // Resource strings are lower case, with "ls_" prepended to the numeric part of the license server error message
                var msg = _localeService.GetLocaleString("ls_" + activationResult.Message.GetNumericStringFromText());
                // Resource strings are lower case
                var code = _localeService.GetLocaleString(activationResult.Code.ToString());
                var content = code + "\r\n" + msg;

                _confirmationDialogVm.Width = 400;
                _confirmationDialogVm.Height = 300;
                _confirmationDialogVm.Content = new AlertVm
                {
                    Content = content,
                    IsCancelVisible = false
                };
                // OK is given whatever cancel command the shared dialog currently holds, so both
                // buttons act the same.
                _confirmationDialogVm.OkCommand = _confirmationDialogVm.CancelCommand;
                _confirmationDialogVm.Header = "Error";

                ShowDialog(_confirmationDialogVm);
            }
        }

        /// <summary>
        /// Builds a free-version request offline. A non-null byte result is written to
        /// ActivationRequest.dat in the file service folder; a null result writes nothing, and no
        /// dialog is shown either way.
        /// </summary>
        private async void GenerateFreeLimitedVersion()
        {
            ShowGlobalSpinner = true;

            var payload = new LicenseActivationPayload
            {
                CustomerInfo = EndUserInfoVm.GetModel(),
                Reseller = DealerInfoVm.GetModel()
            };
            var result = await _licenseService.GenerateFreeLimitedVersion(payload);

            ShowGlobalSpinner = false;

            if (result != null)
            {
                SaveByteArrayToFileWithFileStream(result, "ActivationRequest.dat");
            }
        }

        /// <summary>
        /// Same as GenerateFreeLimitedVersion but includes the typed key as the serial number, and
        /// writes to the same ActivationRequest.dat name.
        /// </summary>
        private async void GenerateRequestFile()
        {
            ShowGlobalSpinner = true;
            var payload = new LicenseActivationPayload
            {
                CustomerInfo = EndUserInfoVm.GetModel(),
                Reseller = DealerInfoVm.GetModel()
            };
            payload.CustomerInfo.SerialNumber = ActivationKey;
            var result = await _licenseService.GenerateRequestFile(payload);

            ShowGlobalSpinner = false;

            if (result != null)
            {
                SaveByteArrayToFileWithFileStream(result, "ActivationRequest.dat");
            }
        }

        /// <summary>
        /// Writes the bytes to the path returned by ValidateFile for the folder path combined with
        /// the name. File.Create replaces any existing file with that path, and the using
        /// declaration closes the stream when the method returns.
        /// </summary>
        private void SaveByteArrayToFileWithFileStream(byte[] data, string fileName)
        {
            string filePath = Path.Combine(_fileService.GetFolderPath(), fileName);

            // Create the file and write bytes
            using FileStream stream = File.Create(_fileService.ValidateFile(filePath));
            stream.Write(data, 0, data.Length);
        }

        #endregion Command Helper Functions
    }
}
