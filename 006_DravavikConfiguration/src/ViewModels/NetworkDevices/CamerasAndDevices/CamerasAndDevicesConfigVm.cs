/*
 * Builds and drives the Cameras and Devices configuration section. On a visit while the section is
 * selected, Handle calls Load, which clears the previous lists and status subscriptions. Load then
 * reads the devices and the NVR-type recorders, builds one NVRInfoVm per recorder with its
 * devices, and subscribes each device to status events. After that it fills the details pane and
 * the discovered-device list. Row clicks and check boxes put the checked devices into DetailsVm,
 * and Save and Reset act on its edits. Adds, deletes and moves go to the device service as bulk
 * operations, and device notices from the resource service update the matching recorder's list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ClosedXML.Excel;
using Prism.Commands;
using Prism.Ioc;
using Prism.Navigation;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Constants;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using SystemEvent = Dravavik.Common.Models.Notifications.SystemEvent;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.CamerasAndDevices;

/// <summary>
/// The Cameras and Devices section: each recorder with its devices, the details pane of the
/// checked devices, the devices discovery found, and the add, delete and move of devices. The
/// details pane's edits are this section's unsaved changes.
/// </summary>
public class CamerasAndDevicesConfigVm : ConfigSectionBaseVm
{
    #region Fields

    private readonly ICameraAndDeviceService _cameraAndDeviceService;
    private readonly IResourceService _resourceService;
    private readonly IConfigNotificationService _configNotificationService;
    private readonly IFileService _fileService;
    /// <summary>
    /// Each export row is built in this column order, and the Excel loop indexes rows by this
    /// array's length, so rows and header must keep the same ten entries in the same order.
    /// </summary>
    private static readonly string[] ExportHeader = { "Recorder", "Name", "IP Address", "Port", "Vendor", "Model", "Type", "MAC Address", "Version", "Status" };
    /// <summary>
    /// Holds the device-notice subscription for the whole lifetime of the section; only Dispose
    /// releases it.
    /// </summary>
    private readonly CompositeDisposable _disposables = new();
    /// <summary>
    /// Holds the per-device status subscriptions of the current lists. Cleanup disposes it and
    /// creates a new one, because an Rx CompositeDisposable that is already disposed disposes
    /// anything added to it at once.
    /// </summary>
    private CompositeDisposable _statusSubscriptions = new();
    private readonly DialogVm _dialogVm;
    private readonly DialogVm _confirmationDialogVm;
    /// <summary>
    /// Keeps the devices checked at the Remove click, so the confirmation deletes exactly those
    /// even if the check boxes change while it is open.
    /// </summary>
    private List<DeviceInfoVm> _devicesToDelete = new();
    private ICommand _singleSelectCommand;
    private ICommand _multipleSelectCommand;
    private ICommand _addManualCommand;
    private ICommand _addDiscoveredCommand;
    private ICommand _bulkUploadCommand;
    private ICommand _removeCommand;
    private ICommand _moveCommand;
    private ICommand _dialogCancelCommand;
    private ICommand _exportCommand;
    private DelegateCommand<LinkedResourceVm> _navigateToResourceCommand;
    private string _filterText;
    private NVRInfoVm _targetNvr;
    private List<DiscoverdDevicesVm> _discoveredDevices = new();

    #endregion

    public CamerasAndDevicesConfigVm(ICameraAndDeviceService cameraAndDeviceService, IResourceService resourceService,
        IConfigNotificationService configNotificationService, IFileService fileService)
    {
        _cameraAndDeviceService = cameraAndDeviceService;
        _resourceService = resourceService;
        _configNotificationService = configNotificationService;
        _fileService = fileService;

        DisplayName = "Cameras and Devices";
        IconKey = ConfigIconKeys.CamerasAndDevices;
        SectionCategory = SectionCategory.NetworkDevices;
        Order = 3;

        var excel = new CameraAndDevicesExportVm { ExportCommand = ExportCommand };
        excel.ExportItem = excel.Excel;
        // Both entries share ExportCommand; ExecuteExportCommand treats the HTML constant as HTML
        // and any other value as Excel.
        ExportItems = new List<CameraAndDevicesExportVm> { new() { ExportItem = CameraAndDevicesExportVm.HTML, ExportCommand = ExportCommand }, excel };
        DetailsVm = new DetailsVm();
        ProgressStatusVm = new ProgressStatusVm();
        // One dialog is reused for the manual add and the bulk upload; each command sets its
        // Header and Content before showing it.
        _dialogVm = new DialogVm
        {
            Margin = new Thickness(0, 50, 0, 0),
            Width = 480,
            Height = 600,
            ShowHeader = true,
            ShowActionButtons = false,
            CancelCommand = DialogCancelCommand
        };

        _confirmationDialogVm = new DialogVm
        {
            Margin = new Thickness(0, 200, 0, 0),
            Width = 400,
            Height = 200,
            ShowHeader = true,
            Header = _localeService.GetLocaleString("confirmHeader"),
            Content = new AlertVm { Content = _localeService.GetLocaleString("_confirmDelete_"), OkContent = "Yes", CancelContent = "No" },
            OkCommand = new DelegateCommand(ExecuteDeleteDevices),
            CancelCommand = new DelegateCommand(() => HideDialog(_confirmationDialogVm))
        };

        // The subscription is made once and kept across visits; a notice that arrives while no
        // recorder is listed finds no match in OnDeviceUpdate and is dropped.
        _disposables.Add(_resourceService.DeviceUpdateStream.Subscribe(OnDeviceUpdate));
        Init();
    }

    #region Properties

    public ObservableCollection<NVRInfoVm> Nvrs { get; } = new();

    public DetailsVm DetailsVm { get; }

    public ProgressStatusVm ProgressStatusVm { get; }

    public List<CameraAndDevicesExportVm> ExportItems { get; }

    /// <summary>
    /// Devices discovery found and no recorder holds yet.
    /// </summary>
    public List<DiscoverdDevicesVm> DiscoveredDevices
    {
        get => _discoveredDevices;
        set => SetProperty(ref _discoveredDevices, value);
    }

    /// <summary>
    /// The recorder that discovered devices are added to and checked devices are moved to.
    /// </summary>
    public NVRInfoVm TargetNvr
    {
        get => _targetNvr;
        set => SetProperty(ref _targetNvr, value);
    }

    /// <summary>
    /// Each recorder's list shows the devices whose address, vendor, model or name holds the text.
    /// </summary>
    public string FilterText
    {
        get => _filterText;
        // A null text is passed to every recorder as an empty string.
        set => SetProperty(ref _filterText, value, () => Nvrs.ToList().ForEach(v => v.SearchCommand(value ?? string.Empty)));
    }

    /// <summary>
    /// Recomputed on every read, so each use sees the check boxes as they are at that moment.
    /// </summary>
    private List<DeviceInfoVm> SelectedDevices => Nvrs.SelectMany(v => v.GetSelectedDevice()).ToList();

    #endregion

    #region Commands

    /// <summary>
    /// A row click: that device alone is checked and shown.
    /// </summary>
    public ICommand SingleSelectCommand => _singleSelectCommand ??= new DelegateCommand<DeviceInfoVm>(device =>
    {
        // Clearing every recorder first makes this device the only checked one across all
        // recorders, not just within its own.
        Nvrs.ToList().ForEach(v => v.ClearSelection());
        device.IsSelected = true;
        LoadDetails();
    });

    /// <summary>
    /// A row's check box: the details pane shows every checked device.
    /// </summary>
    public ICommand MultipleSelectCommand => _multipleSelectCommand ??= new DelegateCommand<DeviceInfoVm>(_ => LoadDetails());

    public ICommand AddManualCommand => _addManualCommand ??= new DelegateCommand(ExecuteAddManualCommand);

    public ICommand AddDiscoveredCommand => _addDiscoveredCommand ??= new DelegateCommand(ExecuteAddDiscoveredCommand);

    public ICommand BulkUploadCommand => _bulkUploadCommand ??= new DelegateCommand(ExecuteBulkUploadCommand);

    public ICommand RemoveCommand => _removeCommand ??= new DelegateCommand(ExecuteRemoveCommand);

    public ICommand MoveCommand => _moveCommand ??= new DelegateCommand(ExecuteMoveCommand);

    /// <summary>
    /// Writes every listed device, as an HTML table (parameter "html") or an Excel sheet.
    /// </summary>
    public ICommand ExportCommand => _exportCommand ??= new DelegateCommand<string>(ExecuteExportCommand);

    public ICommand DialogCancelCommand => _dialogCancelCommand ??= new DelegateCommand(() => HideDialog(_dialogVm));

    /// <summary>
    /// Opens the section of a device's linked resource; a type no section names opens Cameras.
    /// </summary>
    public DelegateCommand<LinkedResourceVm> NavigateToResourceCommand => _navigateToResourceCommand ??= new DelegateCommand<LinkedResourceVm>(v =>
        RunContext?.RequestNavigation(new NavigationParameters
        {
            { "id", v?.Id ?? Guid.Empty },
            { "configType", Enum.TryParse(v?.ResourceType.ToString(), true, out ConfigTypeEnum type) ? type : ConfigTypeEnum.CameraAndDevices }
        }));

    #endregion

    #region Section

    /// <summary>
    /// Takes the device navigations of the other pages: PartnersItemVm's fallback (Cameras) and the Dashboard's
    /// "go to device" (ResourceDetails, Network), each with the device's id.
    /// </summary>
    public override bool CanHandle(object context)
    {
        return context is ConfigTypeEnum.CameraAndDevices or ConfigTypeEnum.Cameras or ConfigTypeEnum.ResourceDetails or ConfigTypeEnum.Network;
    }

    /// <summary>
    /// The lists are rebuilt on each visit; a Guid argument then checks and shows that device.
    /// </summary>
    public override async Task Handle(object metaInfo)
    {
        await _auditLogger.Log("ConfigCamerasAndDevices", "Navigation", "Click", "Clicked to: CamerasAndDevices");
        // When IsSelected is false the call only writes the audit entry and fetches nothing.
        if (IsSelected)
        {
            await Load();
            // The id is looked up in every recorder and the first match wins; an unknown id or a
            // non-Guid argument only loads the lists.
            var device = metaInfo is Guid id ? Nvrs.Select(v => v.GetDevice(id)).FirstOrDefault(v => v != null) : null;
            if (device != null)
            {
                SingleSelectCommand.Execute(device);
            }
        }
    }

    public override Task Save(bool suppressSpinner)
    {
        // The outcome of ExecuteSaveCommand is neither awaited nor checked here; the returned task
        // is already complete.
        DetailsVm.ExecuteSaveCommand();
        return Task.CompletedTask;
    }

    public override void Reset(bool suppressSpinner)
    {
        DetailsVm.Reset();
        // The change status is cleared after the pane is reset, so the restored values do not
        // count as edits.
        ResetChangeStatus();
    }

    public override void Unload()
    {
        Cleanup();
        ResetChangeStatus();
        base.Unload();
    }

    protected override void OnLogout()
    {
        // Unloading first releases the status subscriptions and recorder models before the base
        // logout handling runs.
        Unload();
        base.OnLogout();
    }

    public override void Dispose()
    {
        Cleanup();
        _disposables.Dispose();
        base.Dispose();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Recorders come from the resource service, their devices from the device service; each
    /// device gets its status events and the resources it serves. The provider ids that tell the
    /// devices' types are taken first from the first recorder's provider list.
    /// </summary>
    private async Task Load()
    {
        ShowGlobalSpinner = true;
        // Cleanup disposes the previous recorders and status subscriptions first, so a repeat
        // visit does not leave two subscriptions per device.
        Cleanup();
        // A null answer counts as no devices; the recorders are still listed, each with no
        // devices.
        var devices = await _cameraAndDeviceService.GetDevices() ?? new List<Device>();
        var nvrs = _resourceService.NvrStreamModels.Where(v => v != null && v.ServerType == ServerType.NVR).ToList();
        // Provider ids come only from the first recorder. With no recorder the call is made for
        // Guid.Empty, and a null answer loads an empty list.
        ConfigConstants.LoadProviderIds(await _cameraAndDeviceService.GetNVRProviders(nvrs.FirstOrDefault()?.Id ?? Guid.Empty) ?? []);
        foreach (var nvr in nvrs)
        {
            var nvrVm = new NVRInfoVm
            {
                Id = nvr.Id,
                Name = nvr.Name,
                IP = nvr.EndPoint?.Host,
                Port = nvr.EndPoint?.Port ?? 0,
                RedundantType = nvr.RedundantType,
                IsExpanded = true
            };
            nvrVm.LoadCommands(SingleSelectCommand, MultipleSelectCommand);
            // Devices are split by ParentId, so a device whose parent is not a listed NVR recorder
            // appears in no list.
            nvrVm.LoadDevices(devices.Where(v => v.ParentId == nvr.Id).ToList());
            nvrVm.DeviceInfos.ToList().ForEach(Watch);
            Nvrs.Add(nvrVm);
        }
        // The target is reset on each load to the first recorder, or null when there is none,
        // which gives add and move a default.
        TargetNvr = Nvrs.FirstOrDefault();
        LoadDetails();
        // This runs after the recorders are built because the known-address set and the TargetNvr
        // passed to LoadModel both come from them.
        await LoadDiscoveredDevices();
        ShowGlobalSpinner = false;
    }

    /// <summary>
    /// Offers the discovered devices that no listed device has the address of.
    /// </summary>
    private async Task LoadDiscoveredDevices()
    {
        var known = Nvrs.SelectMany(v => v.DeviceInfos).Select(v => $"{v.IpAddress}:{v.Port}").ToHashSet();
        var discovered = await _cameraAndDeviceService.GetDiscoveredDevices() ?? new List<DiscoveredDeviceInfo>();
        DiscoveredDevices = discovered.Select(v =>
        {
            var vm = new DiscoverdDevicesVm();
            vm.LoadModel(v, TargetNvr?.IP);
            return vm;
        }).Where(v => v.IsIpv4 && !v.IPAddressList.Any(known.Contains)).ToList();
    }

    private void Watch(DeviceInfoVm device)
    {
        // Linked resources come from the resource service's current snapshot; a null snapshot is
        // passed on as null.
        device.LoadChildResources(_resourceService.ResourceStreamModels?.Where(v => v.DeviceId == device.Id).ToList(), NavigateToResourceCommand);
        // Each subscription goes into the shared set, so Cleanup can end all of them together.
        _statusSubscriptions.Add(_configNotificationService.GetDeviceStatus(device.Id).Subscribe(v => UpdateStatus(device, v)));
    }

    /// <summary>
    /// A device is connected while its state is none; error 5201 means another device answers at
    /// its address, which the details pane then offers to approve.
    /// </summary>
    private static void UpdateStatus(DeviceInfoVm device, SystemEvent @event)
    {
        device.Status = @event.EventState == EventState.STATE_NONE;
        // This is set before StatusName because the fallback arm below reads it. An event in an
        // unlisted state with ErrorCode 5201 shows "Device mismatch"; any other code, or none,
        // shows "Communication Failed".
        device.IsDeviceReplaced = @event.GetKeyValue("ErrorCode")?.Value == "5201";
        device.StatusName = @event.EventState switch
        {
            EventState.STATE_NONE => "Online",
            EventState.STATE_BUSY => "Syncing",
            EventState.STATE_OFFLINE => "Offline",
            _ => device.IsDeviceReplaced ? "Device mismatch" : "Communication Failed"
        };
    }

    /// <summary>
    /// A notice for a device the recorder's list does not hold (a change after a move) is dropped.
    /// </summary>
    private async void OnDeviceUpdate(NotificationPayload<Device> payload)
    {
        // Any exception from the lookup or from HandleDevice is caught and ignored, so it never
        // leaves this async void handler.
        try
        {
            // The recorder is found by the device's ParentId; a notice without an item finds no
            // recorder and is dropped.
            var nvr = Nvrs.FirstOrDefault(v => v.Id == payload.Item?.ParentId);
            if (nvr == null) return;
            await nvr.HandleDevice(payload);
            // A newly added device needs a status subscription and linked resources, which Watch
            // can only give it after HandleDevice has put it in the list.
            if (payload.NotificationType == NotificationType.Added)
            {
                var device = nvr.GetDevice(payload.Item.Id);
                if (device != null) Watch(device);
            }
        }
        catch (Exception)
        {
        }
    }

    private void LoadDetails()
    {
        RegisterObject(DetailsVm, true);
        DetailsVm.LoadModel(SelectedDevices.ToArray());
        // The change status is cleared after the new selection is loaded, so choosing other
        // devices does not count as an unsaved edit.
        ResetChangeStatus();
        RegisterObject(DetailsVm);
    }

    private void Cleanup()
    {
        _statusSubscriptions.Dispose();
        _statusSubscriptions = new CompositeDisposable();
        Nvrs.ToList().ForEach(v => v.Dispose());
        Nvrs.Clear();
        ProgressStatusVm.Reset();
    }

    private void ExecuteAddManualCommand()
    {
        // The manual form gets a copy of the recorder list and closes through DialogCancelCommand,
        // which hides the shared dialog.
        var manualDevicesVm = new ManualDevicesVm(_cameraAndDeviceService, Nvrs.ToList()) { CloseDialogCommand = DialogCancelCommand };
        _dialogVm.Header = "Add Device Manually";
        _dialogVm.Content = manualDevicesVm;
        ShowDialog(_dialogVm);
    }

    /// <summary>
    /// The checked discovered devices are added to the target recorder at their chosen address;
    /// the recorder's device notices then list them.
    /// </summary>
    private async void ExecuteAddDiscoveredCommand()
    {
        // A discovered device is sent only when it is checked and has an address chosen; with no
        // target recorder nothing is sent.
        var selected = DiscoveredDevices.Where(v => v.IsSelected && v.SelectedIPAddress != null).ToList();
        if (TargetNvr == null || !selected.Any()) return;
        var bulkOperation = new BulkOperation<AddServerBulkRequest>
        {
            BulkId = Guid.NewGuid(),
            Requests = selected.Select(v =>
            {
                var endPoint = v.SelectedIPAddress.Split(':');
                return new AddServerBulkRequest
                {
                    RequestId = Guid.NewGuid(),
                    device = new ServerCreationModel
                    {
                        Name = v.Model,
                        DiscoveryUuid = v.Uuid,
                        EndPoints = new[] { new EndPoint { Host = endPoint[0], Port = int.Parse(endPoint[1]) } },
                        SyncSetting = true
                    }
                };
            }).ToList()
        };
        // On success the sent devices leave the discovered list at once; on failure they stay
        // checked for another try.
        if (await _cameraAndDeviceService.CreateBulkDevice(TargetNvr.Id, bulkOperation))
        {
            DiscoveredDevices = DiscoveredDevices.Except(selected).ToList();
        }
    }

    private void ExecuteBulkUploadCommand()
    {
        var bulkUploadVm = ContainerLocator.Container.Resolve<BulkUploadVm>();
        // Load clears the file, the requests and the error, so nothing from an earlier upload is
        // shown.
        bulkUploadVm.Load(Nvrs.ToList(), DialogCancelCommand);
        _dialogVm.Header = "Bulk Upload";
        _dialogVm.Content = bulkUploadVm;
        ShowDialog(_dialogVm);
    }

    private void ExecuteRemoveCommand()
    {
        _devicesToDelete = SelectedDevices;
        // With nothing checked, no confirmation opens.
        if (!_devicesToDelete.Any()) return;
        ShowDialog(_confirmationDialogVm);
    }

    /// <summary>
    /// One request per device; ProgressStatusVm counts their answers and lists the failures.
    /// </summary>
    private async void ExecuteDeleteDevices()
    {
        HideDialog(_confirmationDialogVm);
        var bulkOperation = new BulkOperation<DeleteServerBulkRequest>
        {
            BulkId = Guid.NewGuid(),
            Requests = _devicesToDelete.Select(v => new DeleteServerBulkRequest { RequestId = Guid.NewGuid(), TargetId = v.Id }).ToList()
        };
        // ProgressStatusVm gets the operation and its devices before the request goes out, so it
        // is set up before any answer.
        ProgressStatusVm.InitializeProgress(bulkOperation, _devicesToDelete);
        await _cameraAndDeviceService.DeleteBulkDevices(bulkOperation);
        // The audit entry counts the devices requested, whatever each delete's result.
        await _auditLogger.Log("ConfigCamerasAndDevices", "Modification", "Delete", $"{_devicesToDelete.Count} device(s) deleted");
    }

    private async void ExecuteMoveCommand()
    {
        // Devices already on the target are left out. Moving three checked devices when one
        // already sits on the target sends two requests.
        var devices = SelectedDevices.Where(v => v.NVRId != TargetNvr?.Id).ToList();
        if (TargetNvr == null || !devices.Any()) return;
        var bulkOperation = new BulkOperation<MoveDeviceBulkRequest>
        {
            BulkId = Guid.NewGuid(),
            Requests = devices.Select(v => new MoveDeviceBulkRequest { RequestId = Guid.NewGuid(), DeviceId = v.Id, TargetNvrId = TargetNvr.Id }).ToList()
        };
        ProgressStatusVm.InitializeProgress(bulkOperation, devices);
        await _cameraAndDeviceService.MoveBulkDevices(bulkOperation);
    }

    private void ExecuteExportCommand(string format)
    {
        // Rows follow recorder order, then device order, with one string array per device in
        // ExportHeader's column order.
        var rows = Nvrs.SelectMany(n => n.DeviceInfos.Select(v => new[]
        {
            n.DisplayName, v.DeviceName, v.IpAddress, v.Port.ToString(), v.Vendor, v.Model, v.DeviceType, v.MacAddress, v.Version, v.StatusName
        })).ToList();
        // The name carries local time to the second, so two exports made in the same second get
        // the same name.
        var name = $"CamerasAndDevices.{DateTime.Now:yyyy.MM.dd.HH.mm.ss}";
        if (format == CameraAndDevicesExportVm.HTML)
        {
            var html = new StringBuilder("<html><head><meta charset='utf-8'><title>Cameras and Devices</title></head><body><table border='1'>");
            html.Append("<tr>").Append(string.Concat(ExportHeader.Select(h => $"<th>{h}</th>"))).Append("</tr>");
            // Each cell is HTML-encoded, so characters such as < and & in device text show as text
            // instead of markup.
            rows.ForEach(r => html.Append("<tr>").Append(string.Concat(r.Select(c => $"<td>{System.Net.WebUtility.HtmlEncode(c)}</td>"))).Append("</tr>"));
            html.Append("</table></body></html>");
            _fileService.Save(new FileDetails { Location = _fileService.GetFolderPath(), Name = name + ".html", Content = html.ToString() });
            return;
        }
        // Excel cells are 1-based: row 1 holds the header and device r goes to row r + 2, so the
        // first device lands on row 2, with the recorder name in column 1.
        using var workbook = new XLWorkbook();
        var worksheet = workbook.Worksheets.Add("Cameras and Devices");
        for (var c = 0; c < ExportHeader.Length; c++)
        {
            worksheet.Cell(1, c + 1).Value = ExportHeader[c];
        }
        for (var r = 0; r < rows.Count; r++)
        {
            for (var c = 0; c < ExportHeader.Length; c++)
            {
                worksheet.Cell(r + 2, c + 1).Value = rows[r][c];
            }
        }
        _fileService.SaveWorkbook(new FileDetails { Name = name + ".xlsx" }, workbook);
    }

    #endregion
}
