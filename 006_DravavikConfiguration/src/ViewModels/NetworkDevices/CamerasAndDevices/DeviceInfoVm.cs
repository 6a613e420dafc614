/*
 * Holds the bindable state of one network device for the configuration screens. LoadModel copies a
 * Device record into flat properties, and LoadGenericStreams attaches the video and audio stream
 * view models. Build and LoadChildResources supply the linked-resource list lazily to an expander
 * view; they may run in either order, and a shared TaskCompletionSource passes the list from
 * whichever arrives second to the waiting caller. The constructor subscribes to an authorization
 * stream that keeps IsSyncLicensed current until CleanUp or Dispose releases it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Resources;
using Dravavik.Configuration.Constants;
using Dravavik.Configuration.ViewModels.Common;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.CamerasAndDevices
{
    public class DeviceInfoVm : ChangeNotifier, INavigationalItem
    {
        /// <summary>
        /// Holds the subscription made in the constructor; CleanUp and Dispose dispose it and set
        /// it to null.
        /// </summary>
        private IDisposable? _subscription;

        public ICommand? _deviceChangeCommand;

        public bool IsExpanded { get => field; set => SetProperty(ref field, value); }

        public string DeviceType { get => field; set => SetProperty(ref field, value); }

        public bool Status { get => field; set => SetProperty(ref field, value); }

        public bool IsDeviceReplaced { get => field; set => SetProperty(ref field, value); }

        public bool FlagStatus { get => field; set => SetProperty(ref field, value); }

        /// <summary>
        /// Stays "Syncing" until something else assigns a status, since LoadModel does not set it.
        /// </summary>
        public string StatusName { get => field; set => SetProperty(ref field, value); } = "Syncing";

        public string EventState { get => field; set => SetProperty(ref field, value); }

        public Guid Id { get => field; set => SetProperty(ref field, value); } 

        public string DeviceName { get => field; set => SetProperty(ref field, value); }

        public string Vendor { get => field; set => SetProperty(ref field, value); }

        public string Model { get => field; set => SetProperty(ref field, value); }

        public string MacAddress { get => field; set => SetProperty(ref field, value); }

        public string Version { get => field; set => SetProperty(ref field, value); }

        public string AssignedNVR { get => field; set => SetProperty(ref field, value); }

        public string IpAddress { get => field; set => SetProperty(ref field, value); }

        public int Port { get => field; set => SetProperty(ref field, value); }

        public bool IsSecured { get => field; set => SetProperty(ref field, value); }

        public bool IsSyncOn { get => field; set => SetProperty(ref field, value); }

        public bool IsSyncLicensed { get => field; set => SetProperty(ref field, value); }

        public bool OverlaysSupported { get => field; set => SetProperty(ref field, value); }

        public bool EnabledOverlays { get => field; set => SetProperty(ref field, value); }

        public bool EnabledDevNameOverlay { get => field; set => SetProperty(ref field, value); }

        public bool EnabledDateOverlay { get => field; set => SetProperty(ref field, value); }

        public string UserName { get => field; set => SetProperty(ref field, value); }

        public string Password { get => field; set => SetProperty(ref field, value); }

        public bool IsSelected { get => field; set => SetProperty(ref field, value); }

        public bool IsDevice = true;

        public bool ChangeCredential { get => field; set => SetProperty(ref field, value); }

        public Guid? ProviderId { get => field; set => SetProperty(ref field, value); }

        public Guid NVRId { get => field; set => SetProperty(ref field, value); }

        public int StatusType { get; set; }

        public ICommand? SingleSelectCommand { get; set; }

        public ICommand? MultipleSelectCommand { get; set; }

        /// <summary>
        /// Set from outside; ApproveDeviceChangeCommand forwards to it, passing this view model as
        /// the parameter.
        /// </summary>
        public ICommand? DeviceChangeCommand { get => _deviceChangeCommand; set => SetProperty(ref _deviceChangeCommand, value); }

        public DelegateCommand<INavigationalItem>? RemoveItemCommand { get; set; }

        public DelegateCommand<INavigationalItem>? RemoveItemMouseHoverCommand { get; set; }


        #region Settings


        public DeviceInfoVm()
        {

            // Each value the stream emits recalculates IsSyncLicensed.
            _subscription = GetAuthZStream().Subscribe(ValidateAuthZ);
        }


        private void ValidateAuthZ(bool state)
        {
            // The emitted state is not read here; sync counts as licensed only when both service
            // flags are true.
            IsSyncLicensed = _authZService.LicAllowNotSync && _authZService.AllowNotSync;
        }

        public Device Device { get; private set; }

        /// <summary>
        /// Created on first access and reused afterwards; if DeviceChangeCommand is null, executing
        /// it does nothing.
        /// </summary>
        public ICommand ApproveDeviceChangeCommand => field ??= new DelegateCommand(ExecuteApproveDeviceChangeCommand);
        
        private void ExecuteApproveDeviceChangeCommand()
        {
            DeviceChangeCommand?.Execute(this);
        }

        /// <summary>
        /// Missing nested parts fall back to defaults: with no endpoint, IpAddress is null, Port is
        /// 0 and IsSecured is false. With no overlay settings, every overlay flag is false, and
        /// with no parent, NVRId is Guid.Empty. The record itself is kept in Device.
        /// </summary>
        public virtual void LoadModel(Device deviceInfo)
        {
            Device = deviceInfo;

            DeviceType = GetDeviceType(deviceInfo.ProviderId);

            Id = deviceInfo.Id;
            DeviceName = deviceInfo.Name;
            Vendor = deviceInfo.Vendor;
            Model = deviceInfo.Model;
            Version = deviceInfo.Version;
            MacAddress = deviceInfo.MacAddress;
            IpAddress = deviceInfo.EndPoint?.Host;
            Port = deviceInfo.EndPoint?.Port ?? 0;
            IsSecured = deviceInfo.EndPoint?.Secured ?? false;
            IsSyncOn = deviceInfo.SyncSetting;
            UserName = deviceInfo.Credentials?.Username;
            OverlaysSupported = deviceInfo.OverlaySetting?.OSDSupport ?? false;
            EnabledOverlays = deviceInfo.OverlaySetting?.OSDEnable ?? false;
            EnabledDevNameOverlay = deviceInfo.OverlaySetting?.DeviceNameSetting?.Enable ?? false;
            EnabledDateOverlay = deviceInfo.OverlaySetting?.DateSetting?.Enable ?? false;
            ProviderId = deviceInfo.ProviderId;
            NVRId = deviceInfo.ParentId ?? Guid.Empty;
        }

        /// <summary>
        /// Compares the id against four constants in order; an id that matches none of them is
        /// reported as ONVIF.
        /// </summary>
        public string GetDeviceType(Guid? providerId)
        {
            if (providerId == ConfigConstants.EventsFramework)
            {
                return "EventsFramework";
            }
            else if (providerId == ConfigConstants.GenericRtsp)
            {
                return "GenericRTSP";
            }
            else if (providerId == ConfigConstants.Adam)
            {
                return "ADAM-6050";
            }
            else if (providerId == ConfigConstants.Mobile)
            {
                return "Mobile";
            }
            else
            {
                return "ONVIF";
            }
        }

        /// <summary>
        /// Clears this object's registrations first. Then, for each stream view model whose Streams
        /// list exists, it clears that model's own registrations and registers the model on this
        /// object again.
        /// </summary>
        public void ClearRegisteredProp()
        {
            ClearRegistries();

            if(GenericVideoStreamVms?.Streams is { })
            {
                GenericVideoStreamVms.ClearRegisteredProp();
                RegisterObject(GenericVideoStreamVms, true);
            }

            if (GenericAudioStreamVms?.Streams is { })
            {
                GenericAudioStreamVms?.ClearRegisteredProp();
                RegisterObject(GenericAudioStreamVms, true);
            }
        }

        public GenericStreamVm? GenericVideoStreamVms { get => field; set => SetProperty(ref field, value); }

        public GenericStreamVm? GenericAudioStreamVms { get => field; set => SetProperty(ref field, value); }

        public void LoadGenericStreams(ResourceType resourceType, GenericStreamVm genericStreamVm)
        {
            // Only VideoOut and AudioIn are stored, and other types are ignored; a second call for
            // the same type replaces the earlier model.
            if (resourceType == ResourceType.VideoOut)
                GenericVideoStreamVms = genericStreamVm;
            else if (resourceType == ResourceType.AudioIn)
                GenericAudioStreamVms = genericStreamVm;
        }

        #endregion

        #region Linked resources

        private List<ResourceModel>? _devResources;

        private DelegateCommand<LinkedResourceVm>? _navigateToResourceCommand;

        /// <summary>
        /// Only ever set to true, by LoadChildResources; Build reads it to decide whether it must
        /// wait.
        /// </summary>
        private bool _isLoaded;

        /// <summary>
        /// Shared by Build and LoadChildResources; null means no Build has started or the last
        /// result must be rebuilt.
        /// </summary>
        private TaskCompletionSource<List<LinkedResourceVm>?>? _tcs;

        internal void LoadChildResources(List<ResourceModel>? devResources
            , DelegateCommand<LinkedResourceVm>? nevigateToResourceCommand)
        {
            _devResources = devResources;
            _navigateToResourceCommand = nevigateToResourceCommand;
            _isLoaded = true;
            if (_tcs is not null)
            {
                // A finished task may hold the timeout's null or an older list, so it is dropped
                // and the next Build creates a fresh list from the new data.
                if (_tcs.Task.Status == TaskStatus.RanToCompletion)
                {
                    _tcs = null;
                }
                else
                {
                    // A Build call is still waiting, and completing the task here hands it the
                    // list before the two-second timer can set null.
                    var linkedResources = CreateLinkedResourceVm(_devResources);
                    _tcs.TrySetResult(linkedResources);
                }
            }
        }

        /// <summary>
        /// create the resource list for lazy binding into child device expander view.
        /// 1) wait for linked resource into device data recived. 2) if time is exceded (2 Sec) just return the default task 
        /// </summary>
        public async Task<List<LinkedResourceVm>?> Build()
        {
            if (_tcs is null)
            {
                _tcs = new TaskCompletionSource<List<LinkedResourceVm>?>();
                if (!_isLoaded )
                {
                    // Runs without being awaited: if no data has come after 2000 ms, the waiting
                    // caller gets null. TrySetResult does nothing if LoadChildResources already
                    // completed the task.
                    _ = Task.Run(async () =>
                    {
                        await Task.Delay(2000);
                        if(!_isLoaded)
                            _tcs.TrySetResult(null);
                    });
                    return await _tcs.Task;
                }

                var linkedResources = CreateLinkedResourceVm(_devResources);
                _tcs.TrySetResult(linkedResources);
                return await _tcs.Task;
            }
            else
            {
                // Later calls share the first call's task and get its result, including null after
                // a timeout, until LoadChildResources clears it.
                return await _tcs.Task;
            }
        }

        private List<LinkedResourceVm>? CreateLinkedResourceVm(List<ResourceModel>? devResources)
        {
            var data = devResources?.Select(v => new LinkedResourceVm()
            {
                Id = v.Id,
                Name = v.Name,
                ResourceType = v.ResourceType,
                NevigateToResourceCommand = _navigateToResourceCommand,
                DisplayCategory = ResourceHelper.GetDisplayCategory(v)
            }).ToList();
            // A null resource list becomes an empty list, so Build returns null only after a
            // timeout.
            if (data is null)
            {
                data = new List<LinkedResourceVm>(0);
            }
            return data;
        }

        #endregion

        #region Methods
        /// <summary>
        /// Releases only the authorization subscription and leaves the base class alone; a second
        /// call does nothing, because the field is nulled.
        /// </summary>
        internal void CleanUp()
        {
            _subscription?.Dispose();
            _subscription = null;
        }

        public override void Dispose()
        {
            // Base cleanup runs first, then the subscription is released as in CleanUp.
            base.Dispose();
            _subscription?.Dispose();
            _subscription = null;
        }

        #endregion
    }
}
