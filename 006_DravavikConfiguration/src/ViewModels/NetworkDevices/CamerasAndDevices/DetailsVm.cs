/*
 * Edits one or more selected devices in a details panel and sends the edits to the
 * camera-and-device service. LoadModel stores the selection and loads it into SelectedDeviceInfo,
 * a single long-lived edit copy that the constructor registers so its changes can drive IsDirty.
 * IsDirty in turn enables Save and Cancel. Save builds one update request per stored device from
 * the edit copy, sends them one by one, and shows a shared alert dialog on each failure. On
 * success it resets the edit copy's baseline and, for GenericRTSP devices, also saves stream URIs.
 * Cancel reloads the stored selection, and an advanced-settings dialog opens only for one ONVIF
 * device whose Status is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Prism.Ioc;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Partners;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Behaviors;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.Services;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.CamerasAndDevices
{
    public class DetailsVm : ChangeNotifier
    {
        /// <summary>
        /// One instance serves every opening of the advanced-settings dialog; LoadSetting refills
        /// it from the current selection each time.
        /// </summary>
        readonly AdvancedSettingsVm _advancedSettingsVmDialogVm = new AdvancedSettingsVm();
        /// <summary>
        /// Holds the selection last passed to LoadModel. Save and Reset both read it, so LoadModel
        /// must run before either.
        /// </summary>
        DeviceInfoVm[] _deviceInfoCol;
        private DeviceInfoDetailVm _selectedDeviceInfo;
        public DeviceInfoVm ClonedDeviceInfo;
        readonly ICameraAndDeviceService _cameraAndDeviceService;
        private readonly DialogVm? _dialogVm;
        private readonly DialogVm? _alertIconDialogVm;

        public DeviceInfoDetailVm SelectedDeviceInfo
        {
            get => _selectedDeviceInfo;
            set => SetProperty(ref _selectedDeviceInfo, value);
        }

        bool nvrAvailable = false;
        public bool IsNVRAvailable
        {
            get => nvrAvailable;
            set => SetProperty(ref nvrAvailable, value);
        }

        public DetailsVm()
        {
            // Resolved through Prism's global container locator, so the container must be built
            // before this view model is constructed.
            _cameraAndDeviceService = Prism.Ioc.ContainerLocator.Container.Resolve<ICameraAndDeviceService>();
            _dialogVm = new DialogVm
            {
                Margin = new Thickness(0, 50, 0, 0),
                Width = 832,
                Height = 544,
                Content = _advancedSettingsVmDialogVm,
                CancelCommand = DialogCancelCommand,
                OkCaptionKey = "Save",
                ShowHeader = true,
                Header = "Device Advanced Settings",
            };
            // One alert dialog is reused for every error. Its AlertVm text is overwritten before
            // each show, and both Ok and Cancel only hide it.
            _alertIconDialogVm = new DialogVm
            {
                Margin = new Thickness(0, 200, 0, 0),
                Width = 400,
                Height = 220,
                Content = new AlertVm
                {
                    ShowWarningIcon = true,
                    Content = "Failed to Update",
                    OkContent = "Ok",
                    IsCancelVisible = false,
                },
                ShowHeader = true,
                Header = "Error",
                ShowCancelButton = false,
                OkCommand = new DelegateCommand(() => { HideDialog(_alertIconDialogVm); }),
                CancelCommand = new DelegateCommand(() => { HideDialog(_alertIconDialogVm); }),
            };

            // The edit copy must exist before RegisterProp, which reads SelectedDeviceInfo; its
            // DeviceChangeCommand routes to the approve-replace call.
            SelectedDeviceInfo = new DeviceInfoDetailVm()
            {
                DeviceChangeCommand = ApproveDeviceChangeCommand,
            };
            RegisterProp();
        }

        public ICommand DeviceChangeCommand { get; set; }

        ICommand _dialogCancelCommand;
        public ICommand DialogCancelCommand => _dialogCancelCommand ??= new DelegateCommand(ExecuteDialogCancelCommand);

        ICommand _openAdvancedSettingsCommand;
        /// <summary>
        /// Enabled only when exactly one device is selected, its Status is true (a null
        /// SelectedDeviceInfo counts as false) and its type is "ONVIF". The ObservesProperty calls
        /// re-run this check when any of those three values raises a change.
        /// </summary>
        public ICommand OpenAdvancedSettingsCommand => _openAdvancedSettingsCommand ??= new DelegateCommand(ExecuteOpenAdvancedSettingsCommand,
                                          () =>
                                          {
                                              if (IsSingleDevSelected)
                                              {
                                                  if (SelectedDeviceInfo?.Status ?? false)
                                                  {
                                                      return SelectedDeviceInfo.DeviceType == "ONVIF";
                                                  }
                                              }
                                              return false;
                                          }).ObservesProperty(() => IsSingleDevSelected)
                                          .ObservesProperty(() => SelectedDeviceInfo.Status)
                                          .ObservesProperty(() => SelectedDeviceInfo.DeviceType);
        void ExecuteOpenAdvancedSettingsCommand()
        {

            // Refills the shared settings instance before showing, so the dialog never shows a
            // previously selected device.
            _advancedSettingsVmDialogVm.LoadSetting(SelectedDeviceInfo);
            _dialogVm.Content = _advancedSettingsVmDialogVm;
            ShowDialog(_dialogVm);
        }

        void ExecuteDialogCancelCommand() => HideDialog(_dialogVm);

        ICommand _cancelCommand;
        /// <summary>
        /// Save and Cancel are enabled only while IsDirty is true and are re-queried whenever
        /// IsDirty changes.
        /// </summary>
        public ICommand CancelCommand => _cancelCommand ??= new DelegateCommand(ExecuteCancelCommand, () => IsDirty).ObservesProperty(() => IsDirty);
        ICommand _saveCommand;
        public ICommand SaveCommand => _saveCommand ??= new DelegateCommand(ExecuteSaveCommand, () => IsDirty).ObservesProperty(() => IsDirty);
        ICommand _overlaysCommand;
        public ICommand OverlaysCommand => _overlaysCommand ??= new DelegateCommand(ExecuteOverlaysCommand);

        /// <summary>
        /// Turning overlays off also clears the date and device-name overlay flags; turning them on
        /// leaves both flags as they were.
        /// </summary>
        private void ExecuteOverlaysCommand()
        {
            if (!_selectedDeviceInfo.EnabledOverlays)
            {
                _selectedDeviceInfo.EnabledDateOverlay = false;
                _selectedDeviceInfo.EnabledDevNameOverlay = false;
            }
        }

        /// <summary>
        /// Each device's call has its own try, so one failure shows the alert and the loop moves on
        /// to the next device. The outer try and finally make sure the spinner is hidden even if
        /// building the requests throws.
        /// </summary>
        internal async void ExecuteSaveCommand()
        {
            try
            {
                ShowProgressSpinner();

                // All requests are built before the loop from the edit copy. Clearing the password
                // in RefreshRegistry after the first success therefore does not change the
                // credentials sent for later devices.
                var DeviceModelCol = GetDeviceModel(_deviceInfoCol.ToList(), SelectedDeviceInfo);
                foreach (var item in DeviceModelCol)
                {
                    try
                    {
                        var saveDevices = await _cameraAndDeviceService.SaveDevices(item);
                        if (saveDevices?.Error != null)
                        {
                            (_alertIconDialogVm.Content as AlertVm).Content = saveDevices.Error?.Message ?? _localeService.GetLocaleString("4972");
                            ShowDialog(_alertIconDialogVm);
                        }
                        else
                        {
                            // Runs after every successful device. With three selected devices it
                            // can run three times, each time taking the current values as the new
                            // unchanged baseline.
                            RefreshRegistry();
                            if (SelectedDeviceInfo.DeviceType == "GenericRTSP")
                            {
                                // Not awaited. It can finish after the spinner is hidden, and on
                                // failure it marks the view dirty again.
                                SaveGenericStreams();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        (_alertIconDialogVm.Content as AlertVm).Content = ex.Message ?? _localeService.GetLocaleString("4972");
                        ShowDialog(_alertIconDialogVm);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                HideProgressSpinner();

            }
        }

        /// <summary>
        /// Credential edits are cleared first, so Activate takes an empty password and
        /// ChangeCredential false as the baseline. Deactivate followed by Activate re-captures the
        /// current values, and SetDirty(false) then disables Save and Cancel.
        /// </summary>
        public void RefreshRegistry()
        {
            SelectedDeviceInfo.ChangeCredential = false;
            SelectedDeviceInfo.Password = string.Empty;
            SelectedDeviceInfo.Deactivate();
            SelectedDeviceInfo.Activate();
            SetDirty(false);
        }

        /// <summary>
        /// Collects video streams first, then audio streams, each as its id plus a URI made by
        /// joining DefaultString and Profile. For example, "abc/" and "x" give "abc/x". A missing
        /// stream set is skipped.
        /// </summary>
        public async void SaveGenericStreams()
        {
            try
            {
                List<UpdateStreamModel> models = new();
                if (SelectedDeviceInfo.GenericVideoStreamVms?.Streams != null)
                {
                    models.AddRange(SelectedDeviceInfo.GenericVideoStreamVms.Streams.Select(v => new UpdateStreamModel
                    {
                        StreamId = v.StreamId,
                        Uri = v.DefaultString + v.Profile,
                    }));
                }
                if (SelectedDeviceInfo.GenericAudioStreamVms?.Streams != null)
                {
                    models.AddRange(SelectedDeviceInfo.GenericAudioStreamVms.Streams.Select(v => new UpdateStreamModel
                    {
                        StreamId = v.StreamId,
                        Uri = v.DefaultString + v.Profile,
                    }));
                }
                // The service reports a failed call as false rather than throwing.
                if (!await _cameraAndDeviceService.SaveGenericStreams(models))
                {
                    (_alertIconDialogVm.Content as AlertVm).Content = _localeService.GetLocaleString("4972");
                    ShowDialog(_alertIconDialogVm);
                    // RefreshRegistry has already cleared the dirty flag before this runs, so the
                    // flag is set again here to keep Save available for a retry.
                    SetDirty(true);
                }
            }
            catch (Exception ex)
            {
                (_alertIconDialogVm.Content as AlertVm).Content = ex.Message ?? _localeService.GetLocaleString("4972");
                ShowDialog(_alertIconDialogVm);
                SetDirty(true);
            }
        }

        bool singleDevice = false;
        public bool IsSingleDevSelected
        {
            get => singleDevice;
            set => SetProperty(ref singleDevice, value);
        }
        
        bool isOnvifDevice = false;
        
        public bool IsOnvifDevice
        {
            get => isOnvifDevice;
            set => SetProperty(ref isOnvifDevice, value);
        }

        void ExecuteCancelCommand()
        {
            Reset();
        }

        bool showDetails;

        public bool ShowDetailSection
        {
            get => showDetails;
            set => SetProperty(ref showDetails, value);
        }

        /// <summary>
        /// Unload clears the dirty flag before the new values load. A null or empty selection hides
        /// the details section and leaves the edit copy untouched. Reset passes the stored array
        /// back in, so a null array reaches this method as null.
        /// </summary>
        public void LoadModel(params DeviceInfoVm[] deviceInfos)
        {
            ShowDetailSection = true;
            _deviceInfoCol = deviceInfos;
            Unload();

            if (_deviceInfoCol?.Any() ?? false)
            {
                SelectedDeviceInfo.LoadModel(_deviceInfoCol);
                // IsSingleDevSelected is true only for exactly one device. It controls whether
                // GetDeviceModel sends the edited name and endpoint.
                IsSingleDevSelected = _deviceInfoCol?.Count() == 1;
            }
            else
            {
                ShowDetailSection = false;
            }

            // Computed after loading because it depends on the DeviceType the edit copy has just
            // received.
            IsOnvifDevice = IsSingleDevSelected && SelectedDeviceInfo?.DeviceType == "ONVIF";
        }

        void Unload()
        {
            SetDirty(false);
        }

        public void RegisterProp()
        {
            RegisterObject(SelectedDeviceInfo);
        }

        public void Reset()
        {
            // Reloads the edit copy from the stored device objects, which discards the unsaved
            // edits.
            LoadModel(_deviceInfoCol);
        }

        /// <summary>
        /// Builds one request per device. With a single selection, the name and endpoint come from
        /// the edit copy; with several, each device keeps its own. Credentials are sent only when
        /// ChangeCredential is set, as "Basic " plus Base64 of "user:password", so "a" and "b" give
        /// "Basic YTpi". Sync and overlay settings come from the edit copy for every device. The
        /// date and name overlays are forced off when overlays are disabled.
        /// </summary>
        public List<UpdateDeivceReqModel> GetDeviceModel(List<DeviceInfoVm> deviceInfoList, DeviceInfoVm deviceInfoVm)
        {
            return deviceInfoList.Select(v => new UpdateDeivceReqModel
            {
                Id = v.Id,
                ProviderId = v.ProviderId,
                Name = IsSingleDevSelected ? deviceInfoVm.DeviceName : v.DeviceName,
                EndPoint = !IsSingleDevSelected ? new EndPoint
                {
                    Host = v.IpAddress,
                    Port = v.Port,
                    Secured = v.IsSecured,
                } :
                new EndPoint
                {
                    Host = deviceInfoVm.IpAddress,
                    Port = deviceInfoVm.Port,
                    Secured = deviceInfoVm.IsSecured,
                },
                Credentials = !deviceInfoVm.ChangeCredential ? null : new Credentials
                {
                    Username = deviceInfoVm.UserName,
                    Password = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(deviceInfoVm.UserName + ":" +
                        deviceInfoVm.Password)),
                },
                SyncSetting = deviceInfoVm.IsSyncOn,
                OverlaySetting = new OverlaySetting
                {
                    DeviceId = v.Id.ToString(),
                    OSDSupport = deviceInfoVm.OverlaysSupported,
                    OSDEnable = deviceInfoVm.EnabledOverlays,
                    DateSetting = !deviceInfoVm.EnabledOverlays ?
                    new DateSetting { Enable = false } :
                    new DateSetting { Enable = deviceInfoVm.EnabledDateOverlay },
                    DeviceNameSetting = !deviceInfoVm.EnabledOverlays ?
                    new DeviceNameSetting { Enable = false } :
                    new DeviceNameSetting { Enable = deviceInfoVm.EnabledDevNameOverlay },
                },
            }).ToList();
        }

        ICommand _approveDeviceChangeCommand;
        /// <summary>
        /// The typed command passes the bound DeviceInfoVm to the handler. Errors from the approve
        /// call are swallowed.
        /// </summary>
        public ICommand ApproveDeviceChangeCommand => _approveDeviceChangeCommand ??= new DelegateCommand<DeviceInfoVm>(ExecuteApproveDeviceChangeCommand);

        private async void ExecuteApproveDeviceChangeCommand(DeviceInfoVm deviceInfoVm)
        {
            try
            {
                await _cameraAndDeviceService.ApproveReplaceDevice(deviceInfoVm.Id);
            }
            catch (Exception)
            {
            }
        }
    }
}
