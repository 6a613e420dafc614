using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Dravavik.Common;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Constants;
using Dravavik.Configuration.Contracts;
using EndPoint = Dravavik.Common.Models.EndPoint;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.CamerasAndDevices;

public class ManualDevicesVm : LocaleVm
{
    #region Constant

    /// <summary>
    /// Source type codes. They are passed as the add-command parameter and stored on each
    /// GenericSourceVm to route it to the video or audio list.
    /// </summary>
    public static readonly int VideoSourceType = 1;
    public static readonly int AudioSourceType = 2;

    /// <summary>
    /// Provider names compared case-sensitively in UpdateVisibility. ADAM6050Text is also the name
    /// given to a provider reported as "ADAM".
    /// </summary>
    private const string EventsFrameworkText = "EventsFramework";
    private const string ONVIFText = "ONVIF";
    private const string GenericRTSPText = "GenericRTSP";
    private const string MobileText = "Mobile";
    private const string ADAM6050Text = "ADAM-6050";

    #endregion

    #region Fields
    private ICameraAndDeviceService _cameraAndDeviceService;
    private string _ipAddress;
    private string _username;
    private string _password;
    private bool _isSecured;
    private string _errorMessage;
    private string _phoneName;
    private string _phoneId;
    private bool _isEvent;
    private bool _isOnvif;
    private bool _isGeneric;
    private bool _isMobile;
    private bool _isAdam;
    private bool _isAddStream;
    private NVRInfoVm _nvr;
    private NVRProvidersVm _selectedNVRProvider;
    private ICommand _closeDialogCommand;
    private DelegateCommand _applyCommand;
    private DelegateCommand _applyCloseCommand;
    private ICommand _genericAddSourceCommand;
    private ICommand _genericDeleteSourceCommand;
    /// <summary>
    /// Starting port before any provider is chosen; UpdateVisibility overwrites it per provider.
    /// </summary>
    private int _port = 80;
    private bool _isSyncOn = true;
    private bool _isAddStreamBtn = true;
    private ObservableCollection<GenericSourceVm> _videoSources = new ObservableCollection<GenericSourceVm>();
    private ObservableCollection<GenericSourceVm> _audioSources = new ObservableCollection<GenericSourceVm>();

    #endregion

    #region Constructor

    public ManualDevicesVm(ICameraAndDeviceService cameraAndDeviceService, List<NVRInfoVm> nVRInfoVms)
    {
        IsEventsVisible = false;
        IsOnvifVisible = false;
        IsGenericVisible = false;
        IsMobileVisible = false;
        IsAdamVisible = false;
        _cameraAndDeviceService = cameraAndDeviceService;
        Nvrs = nVRInfoVms;
        // With exactly one NVR it is selected at once, and setting Nvr starts loading its
        // providers without waiting. Otherwise the user must choose, and no providers load until
        // then.
        IsSingleNVR = nVRInfoVms.Count() == 1;
        if (IsSingleNVR)
        {
            Nvr = nVRInfoVms.FirstOrDefault();
        }
        else
        {
            Nvr = null;
        }
        ResetAll();
        // Starts the dialog with one empty video source and one empty audio source.
        ExecuteGenericAddSourceCommand(VideoSourceType);
        ExecuteGenericAddSourceCommand(AudioSourceType);
        GetAuthZStream();
    }

    #endregion

    #region Properties

    public ObservableCollection<NVRProvidersVm> NVRProviders
    {
        get;
        set => SetProperty(ref field, value);
    } = new ObservableCollection<NVRProvidersVm>();

    public NVRProvidersVm SelectedNVRProvider
    {
        get => _selectedNVRProvider;
        set
        {
            // Every provider change, including the reset to null in LoadNVRProviders, recomputes
            // which input group is shown.
            SetProperty(ref _selectedNVRProvider, value);
            UpdateVisibility();
        }
    }

    public List<NVRInfoVm> Nvrs { get; set; }
    public NVRInfoVm Nvr
    {
        get => _nvr;
        set
        {
            // Setting null leaves the current provider list as it is; only a non-null NVR reloads
            // it.
            SetProperty(ref _nvr, value);

            // Fetch NVR providers for the selected NVR
            if (value != null)
            {
                LoadNVRProviders();
            }
        }
    }

    public string IpAddress
    {
        get => _ipAddress;
        set
        {
            SetProperty(ref _ipAddress, value);
            // The apply commands' CanExecute depends on the address, so both must be told to
            // re-check whenever it changes.
            ApplyCloseCommand.RaiseCanExecuteChanged();
            ApplyCommand.RaiseCanExecuteChanged();
            UpdateSourceStreams();
        }
    }

    private void UpdateSourceStreams()
    {
        foreach (var stream in _videoSources)
        {
            stream.DefaultStream = $"rtsp://{IpAddress}:{Port}/";
        }

        foreach (var stream in _audioSources)
        {
            stream.DefaultStream = $"rtsp://{IpAddress}:{Port}/";
        }
    }

    public int Port
    {
        get => _port;
        // Prism runs the callback only when the value actually changes, so setting the same port
        // again leaves the stream prefixes untouched.
        set => SetProperty(ref _port, value, onChanged: UpdateSourceStreams);
    }
    public string UserName
    {
        get => _username;
        set => SetProperty(ref _username, value);
    }
    public string Password
    {
        get => _password;
        set => SetProperty(ref _password, value);
    }
    public bool IsSecured
    {
        get => _isSecured;
        set => SetProperty(ref _isSecured, value);
    }
    public bool IsSyncOn
    {
        get => _isSyncOn;
        set => SetProperty(ref _isSyncOn, value);
    }
    public string ErrorMessage
    {
        get => _errorMessage;
        set => SetProperty(ref _errorMessage, value);
    }

    public string PhoneName
    {
        get => _phoneName;
        set => SetProperty(ref _phoneName, value);
    }

    public string PhoneId
    {
        get => _phoneId;
        set => SetProperty(ref _phoneId, value);
    }

    public bool IsSingleNVR { get; set; }

    public bool IsEventsVisible
    {
        get => _isEvent;
        set => SetProperty(ref _isEvent, value);

    }

    public bool IsOnvifVisible
    {
        get => _isOnvif;
        set => SetProperty(ref _isOnvif, value);

    }
    public bool IsGenericVisible
    {
        get => _isGeneric;
        set => SetProperty(ref _isGeneric, value);

    }

    public bool IsMobileVisible
    {
        get => _isMobile;
        set => SetProperty(ref _isMobile, value);

    }

    public bool IsAdamVisible
    {
        get => _isAdam;
        set => SetProperty(ref _isAdam, value);

    }

    public bool IsAddStreamVisible
    {
        get => _isAddStream;
        set => SetProperty(ref _isAddStream, value);

    }
    public bool IsAddStreamBtnVisible
    {
        get => _isAddStreamBtn;
        set => SetProperty(ref _isAddStreamBtn, value);

    }

    private void UpdateVisibility()
    {
        // All five groups are hidden first so at most one ends up visible. A null or unrecognised
        // provider leaves every group hidden and Port unchanged.
        IsEventsVisible = false;
        IsOnvifVisible = false;
        IsGenericVisible = false;
        IsMobileVisible = false;
        IsAdamVisible = false;
        if (SelectedNVRProvider != null)
        {
            switch (SelectedNVRProvider.Name)
            {
                case EventsFrameworkText:
                    IsEventsVisible = true;
                    // Each recognised provider also sets its default port. Through the Port setter
                    // this rewrites the stream prefixes.
                    Port = 89;
                    break;
                case ONVIFText:
                    IsOnvifVisible = true;
                    Port = 80;
                    break;
                case GenericRTSPText:
                    IsGenericVisible = true;
                    Port = 554;
                    break;
                case MobileText:
                    IsMobileVisible = true;
                    Port = 9000;
                    break;
                case ADAM6050Text:
                    IsAdamVisible = true;
                    Port = 502;
                    break;
                default:
                    break;
            }
        }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Runs without being awaited. Any exception is caught and dropped, leaving the provider list
    /// as far as it was filled.
    /// </summary>
    public async void LoadNVRProviders()
    {
        try
        {
            // Clearing the selection first hides all input groups while the new list loads.
            NVRProviders.Clear();
            SelectedNVRProvider = null;
            // With no NVR chosen, the service is asked with Guid.Empty.
            var nvrs = await _cameraAndDeviceService.GetNVRProviders(Nvr?.Id ?? Guid.Empty);
            if (nvrs != null)
            {
                nvrs.ForEach(v =>
                {
                    // The rename happens on the service's own objects, so ConfigConstants below
                    // also sees "ADAM-6050".
                    if (v.Name.ToUpper() == "ADAM")
                    {
                        v.Name = ADAM6050Text;
                    }
                    // Both serial-port providers are left out of the selectable list, compared
                    // case-insensitively.
                    if (v.Name.ToLower() != "localserialport" && v.Name.ToLower() != "viconserialport")
                    {
                        var modelVm = new NVRProvidersVm()
                        {
                            Id = v.Id,
                            Name = v.Name
                        };
                        if (modelVm.Name.ToUpper() == MobileText.ToUpper())
                        {
                            // The mobile provider stays listed, but whether it can be chosen
                            // follows the licence flag.
                            modelVm.Enabled = _authZService.LicAllowMobileAppToSendStreamingVideo;
                        }
                        NVRProviders.Add(modelVm);
                    }
                });
                // Receives the full list, including the serial-port providers left out above.
                // GetDevice relies on the provider Ids loaded here.
                ConfigConstants.LoadProviderIds(nvrs);
                // ONVIF is preselected when present, matched ignoring case. Otherwise nothing is
                // selected and all groups stay hidden.
                SelectedNVRProvider = NVRProviders.FirstOrDefault(item => item.Name.Equals(ONVIFText, StringComparison.OrdinalIgnoreCase));
            }
        }
        catch (Exception)
        {
        }
    }

    #region Commands

    public ICommand CloseDialogCommand
    {
        get => _closeDialogCommand;
        set => SetProperty(ref _closeDialogCommand, value);
    }

    /// <summary>
    /// Created on first use. CanExecuteManAddCommand gates it and is re-evaluated whenever
    /// IpAddress changes.
    /// </summary>
    public DelegateCommand ApplyCommand => _applyCommand ?? (_applyCommand = new DelegateCommand(ExecuteApplyCommand, CanExecuteManAddCommand));
    /// <summary>
    /// Apply and Clear
    /// </summary>
    private async void ExecuteApplyCommand()
    {
        try
        {
            // The spinner is hidden in finally, so it also goes away when creation fails or
            // throws.
            ShowProgressSpinner();
            var res = await CreateNewDevice();
            if (res)
            {
                // Clearing on success leaves provider, port, stream sources and phone fields as
                // they were, so the next device of the same kind can be entered straight away.
                ResetAll();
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

    private bool CanExecuteManAddCommand()
    {
        if (IpAddress?.Count(v => v == '.') != 3) return false;
        return IPAddress.TryParse(IpAddress, out _);
    }
    public DelegateCommand ApplyCloseCommand => _applyCloseCommand ?? (_applyCloseCommand = new DelegateCommand(ExecuteApplyCloseCommand, CanExecuteManAddCommand));

    /// <summary>
    /// Apply and Close
    /// </summary>
    private async void ExecuteApplyCloseCommand()
    {
        try
        {
            ShowProgressSpinner();
            var res = await CreateNewDevice();
            if (res)
            {
                ResetAll();
                // The dialog closes only when the device was created; on failure it stays open
                // showing ErrorMessage.
                CloseDialogCommand?.Execute(null);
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

    private async Task<bool> CreateNewDevice()
    {
        // Clears the previous error so only this attempt's outcome is shown.
        ErrorMessage = string.Empty;
        // Assumes a provider and an NVR are selected; otherwise the exception is caught and
        // dropped by the calling command.
        var newDevice = GetDevice(SelectedNVRProvider.Id);

        var res = await _cameraAndDeviceService.CreateDevice(Nvr.Id, newDevice);
        // Success means the service returned a result carrying a non-empty Id. Anything else is a
        // failure, and a null result leaves ErrorMessage null.
        if (res != null && res.Id != Guid.Empty)
        {
            return true;
        }

        ErrorMessage = res?.Message;
        return false;
    }

    /// <summary>
    /// The shape is chosen by provider Id against ConfigConstants (taken from the provider list), not by name. Any other provider,
    /// ONVIF included, gets the default shape.
    /// </summary>
    public ManualDeviceCreation GetDevice(Guid? providerrID)
    {
        ManualDeviceCreation newDevice;
        if (providerrID == ConfigConstants.GenericRtsp)
        {
            newDevice = GetGenericDevice();
        }
        else if (providerrID == ConfigConstants.Mobile)
        {
            newDevice = GetMobileDevice();
        }
        else
        {
            newDevice = GetDefaultDevice();
        }
        return newDevice;
    }

    public ManualDeviceCreation GetDefaultDevice()
    {
        var newDevice = new ManualDeviceCreation() { ProviderId = SelectedNVRProvider.Id };
        newDevice.EndPoint = new EndPoint
        {
            Host = IpAddress,
            Port = Port,
            Secured = IsSecured
        };
        // Credentials are sent only when both user name and password are non-blank. The Password
        // field then holds an HTTP Basic value, for example user "a" and password "b" give "Basic
        // YTpi".
        newDevice.Credentials =
            !string.IsNullOrWhiteSpace(UserName) && !string.IsNullOrWhiteSpace(Password) ? new Credentials
            {
                Username = UserName,
                Password = "Basic " +
                           Convert.ToBase64String(Encoding.UTF8.GetBytes(UserName + ":" + Password))
            } : null;
        // The sync setting is sent only with this default shape, not with the generic or mobile
        // ones.
        newDevice.SyncSetting = IsSyncOn;
        return newDevice;
    }


    public ObservableCollection<GenericSourceVm> VideoSources
    {
        get => _videoSources;
        set => SetProperty(ref _videoSources, value);
    }

    public ObservableCollection<GenericSourceVm> AudioSources
    {
        get => _audioSources;
        set => SetProperty(ref _audioSources, value);
    }

    public ManualDeviceCreation GetGenericDevice()
    {
        var newDevice = new GenericDeviceCreation() { ProviderId = SelectedNVRProvider.Id };
        newDevice.EndPoint = new EndPoint
        {
            Host = IpAddress,
            Port = Port,
            Secured = IsSecured
        };
        newDevice.Credentials =
            !string.IsNullOrWhiteSpace(UserName) && !string.IsNullOrWhiteSpace(Password) ? new Credentials
            {
                Username = UserName,
                Password = "Basic " +
                           Convert.ToBase64String(Encoding.UTF8.GetBytes(UserName + ":" + Password))
            } : null;
        // Each list is copied before filtering, so the bound collections are not changed.
        newDevice.GenericVideoSources = GetGenericSource(VideoSources.ToList());
        newDevice.GenericAudioSources = GetGenericSource(AudioSources.ToList());
        return newDevice;
    }

    public List<GenericSource> GetGenericSource(List<GenericSourceVm> genericSourceVms)
    {
        // A source is kept only if at least one of its stream entries has a non-blank path. Once
        // kept, all of its entries are sent, blank ones included.
        genericSourceVms = genericSourceVms.Where(item => item.StreamUris.Any(a => !string.IsNullOrWhiteSpace(a.StreamUri))).ToList();

        return new List<GenericSource>(genericSourceVms?.Select(v => new GenericSource
        {
            StreamsUri = v.StreamUris.Select(stream => stream.DefaultStream + stream.StreamUri).ToList()
        }));
    }

    public ManualDeviceCreation GetMobileDevice()
    {
        // The mobile shape carries the phone name and id and no credentials, even if a user name
        // and password were typed.
        return new MobileDeviceCreation()
        {
            ProviderId = SelectedNVRProvider.Id,
            EndPoint = new EndPoint
            {
                Host = IpAddress,
                Port = Port,
                Secured = IsSecured
            },
            Name = PhoneName,
            MobileUniniqueId = PhoneId
        };
    }

    public void ResetAll()
    {
        // Going through the IpAddress setter also refreshes both apply commands and rewrites every
        // stream prefix to the empty address.
        IpAddress = string.Empty;
        IsSecured = false;
        IsSyncOn = true;
        UserName = string.Empty;
        Password = string.Empty;
        ErrorMessage = string.Empty;
    }

    public ICommand GenericAddSourceCommand => _genericAddSourceCommand ?? (_genericAddSourceCommand = new DelegateCommand<int?>(ExecuteGenericAddSourceCommand));

    private void ExecuteGenericAddSourceCommand(int? sourceType)
    {
        // The new source gets the current address and port as its prefix and shares the one delete
        // command.
        var source = new GenericSourceVm((int)sourceType);
        source.DefaultStream = $"rtsp://{IpAddress}:{Port}/";
        source.DeleteSourceCommand = GenericDeleteSourceCommand;
        // A type other than the two constants creates a source that is added to neither list.
        if (sourceType == VideoSourceType)
        {
            VideoSources.Add(source);
            SetVideoDeleteButton();
        }
        else if (sourceType == AudioSourceType)
        {
            AudioSources.Add(source);
            SetAudioDeleteButton();
        }
    }
    public void SetVideoDeleteButton()
    {
        // The delete button shows only while a list holds more than one source, so the last
        // remaining source cannot be removed through its button.
        var result = VideoSources.Count() > 1 ? true : false;
        // All is used to visit every item, with the assignment as the predicate. When result is
        // false it stops after the first item, but that case only arises with at most one item.
        VideoSources.All(item => item.ShowDeleteButton = result);
    }
    public void SetAudioDeleteButton()
    {
        var result = AudioSources.Count() > 1 ? true : false;
        AudioSources.All(item => item.ShowDeleteButton = result);
    }
    public ICommand GenericDeleteSourceCommand => _genericDeleteSourceCommand ?? (_genericDeleteSourceCommand = new DelegateCommand<GenericSourceVm>(ExecuteGenericDeleteSourceCommand));
    private void ExecuteGenericDeleteSourceCommand(GenericSourceVm source)
    {
        // The source's own type decides which list it is removed from, then that list's delete
        // buttons are recomputed.
        if (source.SourceType == VideoSourceType)
        {
            VideoSources.Remove(source);
            SetVideoDeleteButton();
        }
        else if (source.SourceType == AudioSourceType)
        {
            AudioSources.Remove(source);
            SetAudioDeleteButton();
        }
    }
    #endregion Commands

    #endregion
}
