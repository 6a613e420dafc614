/*
 * Lets the user pick a CSV file, turns its lines into add-device requests and sends them to the
 * chosen recorder as one bulk operation. Load resets the dialog for a list of recorders.
 * BrowseCommand fills Requests through ReadRequests. UploadCommand is enabled only while a
 * recorder is chosen and at least one request was read, and the Nvr and Requests setters re-raise
 * its can-execute check. A successful upload runs the close command handed to Load; a failed one
 * shows an error and keeps the dialog open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.CamerasAndDevices;

/// <summary>
/// Adds the devices listed in a CSV file to one recorder in a single bulk request. Each line is
/// "address,port,user name,password"; a line whose first field is no IP address (a header) is
/// skipped, and a missing port means 80.
/// </summary>
public class BulkUploadVm : LocaleVm
{
    private readonly ICameraAndDeviceService _cameraAndDeviceService;
    private readonly IFileService _fileService;
    private ICommand _browseCommand;
    private DelegateCommand _uploadCommand;

    public BulkUploadVm(ICameraAndDeviceService cameraAndDeviceService, IFileService fileService)
    {
        _cameraAndDeviceService = cameraAndDeviceService;
        _fileService = fileService;
    }

    public List<NVRInfoVm> Nvrs { get; private set; }

    public NVRInfoVm Nvr
    {
        get;
        set => SetProperty(ref field, value, () => UploadCommand.RaiseCanExecuteChanged());
    }

    public string FilePath
    {
        get;
        set => SetProperty(ref field, value);
    }

    public List<AddServerBulkRequest> Requests
    {
        get;
        set => SetProperty(ref field, value, () => UploadCommand.RaiseCanExecuteChanged());
    } = new();

    public string ErrorMessage
    {
        get;
        set => SetProperty(ref field, value);
    }

    public ICommand CloseDialogCommand { get; set; }

    public void Load(List<NVRInfoVm> nvrs, ICommand closeDialogCommand)
    {
        Nvrs = nvrs;
        // With several recorders none is preselected, so Upload stays disabled until the user
        // picks one.
        Nvr = nvrs.Count == 1 ? nvrs[0] : null;
        CloseDialogCommand = closeDialogCommand;
        FilePath = null;
        ErrorMessage = null;
        Requests = new();
    }

    public ICommand BrowseCommand => _browseCommand ??= new DelegateCommand(() =>
    {
        var path = _fileService.GetFilePath("Upload Devices", ".csv");
        if (path == null) return;
        FilePath = path;
        // Requests is replaced, not extended, so browsing again drops the devices of the earlier
        // file.
        Requests = ReadRequests(File.ReadAllLines(path));
        ErrorMessage = Requests.Any() ? null : "No device found in the file";
    });

    public DelegateCommand UploadCommand => _uploadCommand ??= new DelegateCommand(ExecuteUploadCommand, () => Nvr != null && Requests.Any());

    private async void ExecuteUploadCommand()
    {
        ShowProgressSpinner();
        // Each upload draws a new BulkId, so a retry after a failure goes out as a new bulk
        // operation.
        var bulkOperation = new BulkOperation<AddServerBulkRequest> { BulkId = Guid.NewGuid(), Requests = Requests };
        var res = await _cameraAndDeviceService.CreateBulkDevice(Nvr.Id, bulkOperation);
        HideProgressSpinner();
        if (res)
        {
            CloseDialogCommand?.Execute(null);
        }
        else
        {
            ErrorMessage = "Failed to add the devices";
        }
    }

    public static List<AddServerBulkRequest> ReadRequests(IEnumerable<string> lines)
    {
        return lines.Select(v => v.Split(',').Select(f => f.Trim()).ToArray())
            .Where(v => System.Net.IPAddress.TryParse(v[0], out _))
            .Select(v => new AddServerBulkRequest
            {
                RequestId = Guid.NewGuid(),
                device = new ServerCreationModel
                {
                    EndPoints = new[] { new EndPoint { Host = v[0], Port = v.Length > 1 && int.TryParse(v[1], out var port) ? port : 80 } },
                    Credentials = v.Length > 3 && v[2].Length > 0 ? new Credentials
                    {
                        Username = v[2],
                        Password = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(v[2] + ":" + v[3]))
                    } : null,
                    SyncSetting = true
                }
            }).ToList();
    }
}
