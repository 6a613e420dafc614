/*
 * Represents one NVR and the device view models assigned to it, for a grouped, filterable and
 * sortable device list. Devices are added through LoadDevices, the AddDevice overloads or
 * HandleDevice notifications. Each device is recorded in NVRDeviceMap, which maps the device id to
 * this NVR's Id so HasDevice can check membership without scanning the list. The collection and
 * its view are created on first use by CreateCollectionView. The async add and remove paths run
 * list changes on the dispatcher and refresh GroupName, which shows the device count.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Common.Extensions;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.CamerasAndDevices;

public class NVRInfoVm : DeviceInfoVm
{
    public Guid Id { get; set; }
    private string _name;
    public string Name { 
        get => _name; 
        set { 
            SetProperty(ref _name, value);
            // DisplayName is computed from Name, so bindings are told it changed too.
            RaisePropertyChanged("DisplayName");
        } 
    }   

    public int DevCount { get; set; }
    public string IP { get; set; }
    public int Port { get; set; }
    private bool _isExpanded;

    public bool IsExpanded {
        get => _isExpanded;
        set => SetProperty(ref _isExpanded, value);
    }
    private ObservableCollection<DeviceInfoVm> _deviceInfos;
    public ObservableCollection<DeviceInfoVm> DeviceInfos {
        get =>_deviceInfos;
        set => SetProperty(ref _deviceInfos, value) ;
    }

    private ICollectionView? _collectionView;
    public ICollectionView CollectionView {
        get => _collectionView;
        set => SetProperty(ref _collectionView, value);
    }
    public ICommand CheckRow { get; set; }
    public ICommand SortCommand { get; set; }
    private string _displayName => IP + " - " + Name;
    public string DisplayName => _displayName;

    private string _groupName;
    public string GroupName {
        get => _groupName;
        set => SetProperty(ref _groupName, value);
    }

    public RedundantType RedundantType { get; set; }
    private bool _isSelected;
    public bool IsSelected {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }
    public bool IsNVR = true;
    /// <summary>
    /// Read by the collection filter when it runs. Because Contains("") is true, an empty filter
    /// shows every device with at least one non-null searched field.
    /// </summary>
    private string _filterText = string.Empty;
    public ConcurrentDictionary<Guid, Guid > NVRDeviceMap = new ConcurrentDictionary<Guid, Guid>();
    public ICommand RemoveCommand { get; set; }
    private string _rnvrActiveStatus;
    public string RNVRActiveStatus { 
        get => _rnvrActiveStatus;
        set => SetProperty(ref _rnvrActiveStatus, value);
    }
    private int _discoveredDevCount;
    public int DiscoveredDevCount { 
        get => _discoveredDevCount;
        set => SetProperty(ref _discoveredDevCount, value);
    }
    private int _assignedDevCount;
    public int AssignedDevCount {
        get => _assignedDevCount;
        set => SetProperty(ref _assignedDevCount, value);
    }
    public new string Status { get; set; }
    public ICommand SingleSelectCommand { get; set; }
    public ICommand MultipleDevSelectCommand { get; set; }
    public ICommand MultipleSelectCommand { get; set; }
    /// <summary>
    /// The second command is stored as MultipleDevSelectCommand, which devices later receive as
    /// their MultipleSelectCommand. Call this before loading devices, because the current values
    /// are copied into each device when it is created.
    /// </summary>
    public void LoadCommands(ICommand singleSelectCommand, ICommand multipleSelectCommand) {
        this.SingleSelectCommand = singleSelectCommand;
        this.MultipleDevSelectCommand = multipleSelectCommand;
    }

    /// <summary>
    /// Adds straight to the collection on the calling thread, not through the dispatcher. Each
    /// device captures the DisplayName current at load time. TryAdd keeps the first mapping for a
    /// duplicate id, but both view models are still listed.
    /// </summary>
    public void LoadDevices(List<Device> deviceInfoList)
    {
        CreateCollectionView();
        DeviceInfos!.AddRange(deviceInfoList.Select(v => {
            DeviceInfoVm device = new();
            device.LoadModel(v);
            device.AssignedNVR = DisplayName;
            device.SingleSelectCommand= SingleSelectCommand;
            device.MultipleSelectCommand = MultipleDevSelectCommand;
            NVRDeviceMap.TryAdd(v.Id, Id);
            return device;
        }).ToList());
   
        UpdateNVRGroupName();
    }
   
    public List<DeviceInfoVm> GetSelectedDevice()
    {
      return DeviceInfos.Where(item => item.IsSelected).ToList();
    }


    public bool ValidateSelectedDevice()
    {
        // True when no selected device is disconnected; with nothing selected it is also true.
        return !DeviceInfos.Any(item => item.IsSelected && !item.Status);
    }
    public void UpdateSelection(Guid deviceId)
    {
        // Makes this a single selection; an unknown id leaves nothing selected.
        ClearSelection();
        DeviceInfoVm selectedVm = DeviceInfos.FirstOrDefault(v => v.Id == deviceId);
        if(selectedVm != null)
        {
            selectedVm.IsSelected = true;
        }
    }
    public void ClearSelection()
    {
        DeviceInfos.ToList().ForEach(item =>
        {
            item.IsSelected = false;
        });
    }

    public void UpdateStatus(Guid deviceId, string status, bool isConnected)
    {
        // An id not in the list is ignored.
        DeviceInfoVm selectedVm = DeviceInfos.FirstOrDefault(v => v.Id == deviceId);
        if (selectedVm != null)
        {
            selectedVm.Status = isConnected;
            selectedVm.StatusName = status;
        }
    }
    public bool HasDevice(Guid id){
        return NVRDeviceMap.ContainsKey(id);
    }
    public DeviceInfoVm GetDevice(Guid id){
        return DeviceInfos.FirstOrDefault(v => v.Id == id);
    }
    public void SortCollection(string propertyName, ListSortDirection sortDirection)
    {
        CreateCollectionView();
        // Replaces any earlier sort, so only one sort key is ever active.
        CollectionView.SortDescriptions.Clear();
        CollectionView.SortDescriptions.Add(new SortDescription(propertyName, sortDirection));
        CollectionView.Refresh();
    }

    internal void SearchCommand(string filterText) {
        _filterText = filterText;
        CreateCollectionView();
        // The filter reads _filterText on each refresh, so storing the text and refreshing
        // reapplies the search.
        CollectionView.Refresh();
    }

    /// <summary>
    /// Notification types other than Added, Deleted and Modified are ignored.
    /// </summary>
    internal async Task HandleDevice(NotificationPayload<Device> v)
    {
        if (v.NotificationType == NotificationType.Added)
        {
            await AddDevice(v.Item);
        }
        else if (v.NotificationType == NotificationType.Deleted)
        {
            await RemoveDevice(v.Item);
        }
        else if(v.NotificationType == NotificationType.Modified)
        {
            ModifyDevice(v.Item);
        }
    }

    private void ModifyDevice(Device v)
    {
        DeviceInfos.FirstOrDefault(k => k.Id == v.Id).LoadModel(v);
    }

    public async Task AddDevice(Device v)
    {
        DeviceInfoVm vm = new();
        vm.LoadModel(v);
        vm.SingleSelectCommand = SingleSelectCommand;
        vm.MultipleSelectCommand = MultipleDevSelectCommand;
        vm.AssignedNVR = DisplayName;
        // Collection and GroupName changes go through the dispatcher because the list is bound to
        // the UI. The map is updated after that work completes.
        await this.RunOnDispatcher(() =>
        {
            CreateCollectionView();
            DeviceInfos.Add(vm);
            UpdateNVRGroupName();
        });
        NVRDeviceMap.TryAdd(v.Id, Id);
    }

    /// <summary>
    /// Adds an existing view model, keeping its commands and also setting NVRId.
    /// </summary>
    public async Task AddDevice(DeviceInfoVm v)
    {
        v.AssignedNVR = DisplayName;
        v.NVRId = Id;
        await this.RunOnDispatcher(() =>
        {
            CreateCollectionView();
            DeviceInfos.Add(v);
            UpdateNVRGroupName();
        });
        NVRDeviceMap.TryAdd(v.Id, Id);
    }

    private void CreateCollectionView()
    {
        // Runs only while DeviceInfos is null, so the view and its filter are created once. The
        // filter matches IP, vendor, model or device name, ignoring case; for example, "cam"
        // matches device name "Lobby Cam".
        if (DeviceInfos == null)
        {
            DeviceInfos = new ObservableCollection<DeviceInfoVm>();
            CollectionView = CollectionViewSource.GetDefaultView(DeviceInfos);
            CollectionView.Filter = item =>
            {
                if (item is DeviceInfoVm deviceInfo)
                {
                    return (deviceInfo.IpAddress?.Contains(_filterText, StringComparison.OrdinalIgnoreCase) ?? false) ||
                           (deviceInfo.Vendor?.Contains(_filterText, StringComparison.OrdinalIgnoreCase) ?? false) ||
                           (deviceInfo.Model?.Contains(_filterText, StringComparison.OrdinalIgnoreCase) ?? false) ||
                           (deviceInfo.DeviceName?.Contains(_filterText, StringComparison.OrdinalIgnoreCase) ?? false);
                }
                return false;
            };
        }
    }

    public async Task RemoveDevice(Device v)
    {
        // The map entry is removed even when the device is not in the list.
        var device = DeviceInfos?.FirstOrDefault(k => k.Id == v.Id);
        if(device != null) { 
            await this.RunOnDispatcher(() =>
            {
                DeviceInfos.Remove(device);
                UpdateNVRGroupName();
            });
        }
        NVRDeviceMap.TryRemove(v.Id, out var _);
    }

    //This method should be run on dispatcher 
    public void UpdateNVRGroupName() {
        GroupName = $"NVR: {DisplayName} ({DeviceInfos?.Count})";
    }

    internal IEnumerable<Guid> GetGenricDeviceIds()
    {
      // DeviceType must equal "GenericRTSP" exactly; the comparison is case-sensitive.
      return DeviceInfos.Where(item => item.DeviceType == "GenericRTSP").Select(item => item.Id).ToList();
    }

    public void SelectDevices(bool isSelected)
    {
        foreach (DeviceInfoVm deviceInfoVm in DeviceInfos)
        {
            deviceInfoVm.IsSelected = isSelected;
        }
    }

    public void Cleanup()
    {
        // Empties the map and list without disposing the devices, unlike Dispose.
        NVRDeviceMap?.Clear();
        DeviceInfos?.Clear();
    }

    public override void Dispose()
    {
       if (DeviceInfos != null)
       {
           // Devices are disposed before the list is cleared, because clearing first would lose
           // the references.
           foreach(DeviceInfoVm device in DeviceInfos)
            {
                device.Dispose();   
            }
       }
        
        NVRDeviceMap?.Clear();
        DeviceInfos?.Clear();
    }
}
