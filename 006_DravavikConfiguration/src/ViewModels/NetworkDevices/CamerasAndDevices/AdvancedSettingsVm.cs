/*
 * Drives a device's advanced settings page, where one settings section at a time is loaded for the
 * device held in DeviceInfoVm. LoadSetting opens the first section, and SelectCommand switches
 * sections. When the current section is dirty, the requested one is parked in _settingVm and a
 * save prompt is shown instead. The prompt's answer decides whether the current section is saved,
 * discarded or kept. Every switch unloads the old section before the new one is loaded.
 */
using Prism.Commands;
using Prism.Ioc;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Services;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.ViewModels.NetworkDevices.CamerasAndDevices.AdvancedSettings;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.CamerasAndDevices
{
    public class AdvancedSettingsVm : ChangeNotifier
    {
        /// <summary>
        /// Section the user asked for while the current one had unsaved edits; it is read only once
        /// the save prompt is answered.
        /// </summary>
        private SettingBaseVm _settingVm;
        private DeviceInfoVm _deviceInfoVm;
        private List<SettingBaseVm> _settingsVm;
        private SettingBaseVm _selectedBaseVm;
        private ICommand _selectCommand;
        protected DialogVm _saveDialogVm;
        private ICommand _dialogNoSaveCommand;
        private DelegateCommand _dialogSaveCommand;

        public DeviceInfoVm DeviceInfoVm
        {
            get => _deviceInfoVm;
            set => SetProperty ( ref _deviceInfoVm, value );
        }

        public List<SettingBaseVm> SettingsVm
        {
            get => _settingsVm;
            set => SetProperty ( ref _settingsVm, value );
        }
        public SettingBaseVm SelectedBaseVm
        {
            get => _selectedBaseVm;
            set => SetProperty ( ref _selectedBaseVm, value );
        }

        public AdvancedSettingsVm ()
        {
            // The prompt is built once. DialogSaveCommand and DialogDoNotSaveCommand create their
            // commands on first read, so they already exist when they are assigned here.
            _saveDialogVm = new DialogVm
            {
                Margin = new System.Windows.Thickness ( 0, 200, 0, 0 ),
                Width = 400,
                Height = 200,
                Content = new AlertVm {
                    Content = _localeService.GetLocaleString ( "confirmBody" ),
                    OkContent = "Save",
                    CancelContent = _localeService.GetLocaleString ( "not_save" ),
                    IsAddonButtonVisible = true
                },
                ShowHeader = true,
                Header = _localeService.GetLocaleString ( "confirmHeader" ),
                OkCommand = DialogSaveCommand,
                CancelCommand = DialogDoNotSaveCommand
            };

            // Sections are resolved from the container by name, and list order is the display
            // order; LoadSetting always opens the first one, resolved as CredentialsVm.
            SettingsVm = new List<SettingBaseVm>
            {
                ContainerLocator.Container.Resolve<SettingBaseVm>("CredentialsVm"),
                ContainerLocator.Container.Resolve<SettingBaseVm>("NetworkVm"),
                ContainerLocator.Container.Resolve<SettingBaseVm>("OnvifProfileVm"),
                ContainerLocator.Container.Resolve<SettingBaseVm>("EventSubscriptionVm"),
                ContainerLocator.Container.Resolve<SettingBaseVm>("SyncDeviceVm"),
            };
        }

        public void LoadSetting ( DeviceInfoVm deviceInfoVm )
        {
            DeviceInfoVm = deviceInfoVm;

            // The null check covers the first call, when no section has been selected yet.
            SelectedBaseVm?.Unload ();

            SelectedBaseVm = SettingsVm.First ();
            // SelectedBaseVm already equals the first section here, so unless it reports dirty,
            // the else branch unloads it and loads it again with the new device's details.
            ExecuteSelectCommand ( SelectedBaseVm );
        }
        public ICommand SelectCommand => _selectCommand ?? ( _selectCommand = new DelegateCommand<SettingBaseVm> ( ExecuteSelectCommand ) );

        public ICommand DialogDoNotSaveCommand => _dialogNoSaveCommand ?? ( _dialogNoSaveCommand = new DelegateCommand<string> ( ExecuteDialogDoNotSaveCommand ) );

        private void ExecuteDialogDoNotSaveCommand ( string cancelled )
        {
            // Only the text False, in any case, discards the edits and moves to the parked
            // section. Any other value leaves the dirty section selected, only marking it selected
            // again and closing the prompt.
            if ( bool.FalseString.EqualsIgnoreCase ( cancelled ) )
            {
                SelectedBaseVm.Reset ();
                SelectedBaseVm.Unload ();
                SelectedBaseVm = _settingVm;
                LoadSelectedSection ();
            }

            SelectedBaseVm.IsSelected = true;
            HideDialog ( _saveDialogVm );
        }

        public DelegateCommand DialogSaveCommand => _dialogSaveCommand ?? ( _dialogSaveCommand = new DelegateCommand ( ExecuteDialogSaveCommand ) );

        private void ExecuteDialogSaveCommand ()
        {
            SelectedBaseVm.Save ();
            SelectedBaseVm.Unload ();
            ResetChangeStatus ();
            SetDirty ( false );
            SelectedBaseVm = _settingVm;
            LoadSelectedSection ();
            SelectedBaseVm.IsSelected = true;
            HideDialog ( _saveDialogVm );
        }

        private void ExecuteSelectCommand ( SettingBaseVm settingVm )
        {
            // A null selection counts as clean and falls to the else branch, which calls Unload on
            // it directly, so a section must already be selected, as LoadSetting ensures.
            if ( SelectedBaseVm?.IsDirty == true )
            {
                _settingVm = settingVm;
                ShowDialog ( _saveDialogVm );
            }
            else
            {
                SelectedBaseVm.Unload ();
                SelectedBaseVm = settingVm;
                LoadSelectedSection ();
            }
        }

        /// <summary>
        /// The shown section loads with the device's Id and user name.
        /// </summary>
        private void LoadSelectedSection ()
        {
            // Needs DeviceInfoVm to be set, which LoadSetting does before any section loads; only
            // the Id and user name are passed, not a password.
            SelectedBaseVm.Load ( new UpdateDeivceReqModel
            {
                Id = this.DeviceInfoVm.Id,
                Credentials = new Credentials { Username = this.DeviceInfoVm.UserName }
            } );
        }
    }
}
