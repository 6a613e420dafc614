/*
 * Serves as the editable copy shown in the device details panel, filled from one device or from
 * several. With one device it takes all of that device's values, its status, linked resources and
 * generic streams. With several it keeps only the flags that every device shares. Change tracking
 * runs in two steps: Deactivate clears the registrations, and Activate resets the change status
 * and registers comparisons against the values present at that moment. Linked resources appear in
 * a view grouped by DisplayCategory, with a placeholder entry while they load or when none are
 * found.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Common.Extensions;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.CamerasAndDevices
{
    public class DeviceInfoDetailVm : DeviceInfoVm
    {
        /// <summary>
        /// This is the source of LinkedResCollectionview. It is only changed on the dispatcher,
        /// because the view is bound to it.
        /// </summary>
        private ObservableCollection<LinkedResourceVm> _linkedResources = new ObservableCollection<LinkedResourceVm>();

        private ListCollectionView _linkedResCollectionview;
        private LinkedResourceVm _resourceNotFoundVm;
        private bool _isMultipleSelected;

        public ListCollectionView LinkedResCollectionview
        {
            get => _linkedResCollectionview;
            set => SetProperty(ref _linkedResCollectionview, value);
        }

        public bool IsMultipleSelected
        {
            get => _isMultipleSelected;
            set => SetProperty(ref _isMultipleSelected, value);
        }

        public DeviceInfoDetailVm()
        {
            LinkedResCollectionview = new ListCollectionView(_linkedResources);
            PropertyGroupDescription grpDesc = new(nameof(LinkedResourceVm.DisplayCategory));
            LinkedResCollectionview.GroupDescriptions.Add(grpDesc);
            // A placeholder entry that is shown first and stays in place when Build returns
            // nothing or throws.
            _resourceNotFoundVm = new LinkedResourceVm
            {
                Name = "Resources not",
                NoResourceFound = true,
                ResourceType = ResourceType.Undefined,
            };
        }

        /// <summary>
        /// Deactivate comes first so that loading values is not counted as edits, and Activate
        /// comes last so the loaded values become the baseline. At least one device is required: an
        /// empty array takes the single branch and indexes element 0.
        /// </summary>
        public void LoadModel(params DeviceInfoVm[] deviceInfos)
        {
            Deactivate();
            IsMultipleSelected = deviceInfos.Length > 1;
            if (IsMultipleSelected)
            {
                HandleMultiSelection(deviceInfos);
            }
            else
            {
                HandleSingleSelection(deviceInfos[0]);
            }
            Activate();
        }
        public void HandleMultiSelection(params DeviceInfoVm[] deviceInfos)
        {
            // Each flag is true only if every selected device has it. For example, if two of three
            // devices have sync on, IsSyncOn is false.
            OverlaysSupported = deviceInfos.All(v => v.OverlaysSupported);
            EnabledOverlays = deviceInfos.All(v => v.EnabledOverlays);
            EnabledDateOverlay = deviceInfos.All(v => v.EnabledDateOverlay);
            EnabledDevNameOverlay = deviceInfos.All(v => v.EnabledDevNameOverlay);
            IsSyncOn = deviceInfos.All(v => v.IsSyncOn);
            // Credential edits always start off, so an unchanged form never sends credentials.
            ChangeCredential = false;
            Password = string.Empty;

        }

        public void HandleSingleSelection(DeviceInfoVm deviceInfoVm)
        {
            LoadModel(deviceInfoVm.Device);
            Status = deviceInfoVm.Status;
            StatusName = deviceInfoVm.StatusName;
            AssignedNVR = deviceInfoVm.AssignedNVR;
            HandleLinkedResources(deviceInfoVm);
            HandleGenericStreams(deviceInfoVm);
            ChangeCredential = false;
            Password = string.Empty;
        }

        /// <summary>
        /// This is async void and is not awaited, so resources can arrive after Activate has
        /// already run. The placeholder is set first and replaced only by a non-empty result. Any
        /// exception is swallowed and leaves the placeholder in place.
        /// </summary>
        public async void HandleLinkedResources(DeviceInfoVm deviceInfoVm)
        {
            try
            {
                await this.RunOnDispatcher(() =>
                {
                    _linkedResources.Clear();
                    _linkedResources.Add(_resourceNotFoundVm);
                });

                var res = await deviceInfoVm.Build();
                if (res != null && res.Any())
                {
                    await this.RunOnDispatcher(() =>
                    {
                        _linkedResources.Clear();
                        _linkedResources.AddRange(res);
                    });
                }
            }
            catch (Exception)
            {
            }

        }

        public void HandleGenericStreams(DeviceInfoVm deviceInfoVm)
        {
            // Each stream set is null when the source device has none.
            GenericAudioStreamVms = deviceInfoVm.GenericAudioStreamVms?.Clone();
            GenericVideoStreamVms = deviceInfoVm.GenericVideoStreamVms?.Clone();
        }

        public void Activate()
        {
            Reset();
            RegisterProps();
        }

        /// <summary>
        /// Clears all registrations, then re-registers any present stream objects and collections
        /// with the true flag. This is the same first step that RegisterProps uses before the
        /// streams register their own properties.
        /// </summary>
        public void Deactivate()
        {
            ClearRegistries();
            if (GenericVideoStreamVms?.Streams != null)
            {
                RegisterObject(GenericVideoStreamVms, true);
                RegisterCollection(GenericVideoStreamVms.Streams, true);
            }

            if (GenericAudioStreamVms?.Streams != null)
            {
                RegisterObject(GenericAudioStreamVms, true);
                RegisterCollection(GenericAudioStreamVms.Streams, true);
            }
        }

        void Reset()
        {
            ResetChangeStatus();
            // Clears the dirty flag so that Save and Cancel start disabled after every load.
            SetDirty(false);
        }

        /// <summary>
        /// Each closure captures the property's value at the moment of registration and reports a
        /// change once the live value differs. ChangeCredential counts as changed whenever it is
        /// true. The name, address, port, credentials, MAC and streams are tracked only for a
        /// single device, since a multi-selection edits only the shared flags.
        /// </summary>
        public void RegisterProps()
        {
            var oldIsSyncOn = IsSyncOn;
            RegisterProp(nameof(IsSyncOn), () => { return oldIsSyncOn != IsSyncOn; });

            var oldEnabledOverlays = EnabledOverlays;
            RegisterProp(nameof(EnabledOverlays), () => { return oldEnabledOverlays != EnabledOverlays; });

            var oldEnabledDevNameOverlay = EnabledDevNameOverlay;
            RegisterProp(nameof(EnabledDevNameOverlay), () => { return oldEnabledDevNameOverlay != EnabledDevNameOverlay; });

            var oldEnabledDateOverlay = EnabledDateOverlay;
            RegisterProp(nameof(EnabledDateOverlay), () => { return oldEnabledDateOverlay != EnabledDateOverlay; });

            RegisterProp(nameof(ChangeCredential), () => { return ChangeCredential; });
            
            if (!IsMultipleSelected)
            {
                var oldName = DeviceName;
                RegisterProp(nameof(DeviceName), () => { return oldName != DeviceName; });

                var oldIpAddress = IpAddress;
                RegisterProp(nameof(IpAddress), () => { return oldIpAddress != IpAddress; });

                var oldPort = Port;
                RegisterProp(nameof(Port), () => { return oldPort != Port; });

                var oldIsSecured = IsSecured;
                RegisterProp(nameof(IsSecured), () => { return oldIsSecured != IsSecured; });

                var oldUserName = UserName;
                RegisterProp(nameof(UserName), () => { return oldUserName != UserName; });

                var oldPassword = Password;
                RegisterProp(nameof(Password), () => { return oldPassword != Password; });

                var oldMacAddress = MacAddress;
                RegisterProp(nameof(MacAddress), () => { return oldMacAddress != MacAddress; });

                if (GenericVideoStreamVms?.Streams != null)
                {
                    // The order here must be kept: register with true, let the stream set register
                    // its own properties, then register again with false.
                    RegisterObject(GenericVideoStreamVms, true);
                    RegisterCollection(GenericVideoStreamVms.Streams, true);
                    GenericVideoStreamVms.RegisterProps();
                    RegisterObject(GenericVideoStreamVms, false);
                    RegisterCollection(GenericVideoStreamVms.Streams, false);
                }

                if (GenericAudioStreamVms?.Streams != null)
                {
                    RegisterObject(GenericAudioStreamVms, true);
                    RegisterCollection(GenericAudioStreamVms.Streams, true);
                    GenericAudioStreamVms.RegisterProps();
                    RegisterObject(GenericAudioStreamVms, false);
                    RegisterCollection(GenericAudioStreamVms.Streams, false);
                }
            }
        }
    }
}
