/*
 * Keeps a list of NVR rows in step with the resource service's NVR stream, filtered to NVR server
 * entries. Two registered panels are driven from whichever rows are checked. Any change to a row's
 * check reloads both panels and resets the section's change tracking, so pending panel edits are
 * dropped when the check state changes. Saving, adding and deleting go to the NVR service, then
 * ask the resource service to reload NVRs; the list is refreshed through the stream rather than
 * edited here. One shared dialog shows remote settings, the add choice and alerts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Common.Helpers;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.Nvrs;

/// <summary>
/// The NVRs section of Network Devices: the server's NVRs (one or several checked) beside the
/// properties and archive drive panels of the checked ones. NVRs found by discovery are added
/// through the secure/unsecure choice, the remote settings dialog changes one NVR's password and
/// network interface, and checked NVRs are removed after a confirmation.
/// </summary>
public class NvrConfigVm : ConfigSectionBaseVm
{
    private readonly IResourceService _resourceService;
    private readonly IResourceNotificationService _resourceNotificationService;
    private readonly INvrService _nvrService;
    private readonly IDeviceDiscoveryService _deviceDiscoveryService;
    private readonly DialogVm _dialogVm;
    private readonly DialogVm _confirmDialogVm;
    private readonly SelectIpAddressDialogVm _selectIpAddressDialogVm;
    private readonly CompositeDisposable _disposables = new();
    /// <summary>
    /// Per-row status subscriptions, cleared on each rebuild so replaced rows stop updating. They
    /// are kept apart from _disposables so a rebuild does not drop the NVR stream.
    /// </summary>
    private readonly CompositeDisposable _statusSubscriptions = new();
    /// <summary>
    /// The discovered device picked in ShowSelectIpAddress; AddSelectedNvr reads it once the choice
    /// dialog closes.
    /// </summary>
    private NvrDeviceDetailsVm _nvrToAdd;
    private ICommand _remoteSettingsCommand;
    private ICommand _discoverCommand;
    private ICommand _removeCommand;
    private ICommand _closeDialogCommand;

    public NvrConfigVm(IResourceService resourceService, IResourceNotificationService resourceNotificationService,
        INvrService nvrService, IDeviceDiscoveryService deviceDiscoveryService)
    {
        _resourceService = resourceService;
        _resourceNotificationService = resourceNotificationService;
        _nvrService = nvrService;
        _deviceDiscoveryService = deviceDiscoveryService;

        DisplayName = "NVRs";
        IconKey = ConfigIconKeys.Nvr;
        SectionCategory = SectionCategory.NetworkDevices;
        Order = 1;

        NvrPropertiesVm = new NvrPropertiesVm(nvrService);
        NvrArchiveDriveVm = new NvrArchiveDriveVm(nvrService, resourceService.NvrStorageStream);
        NvrRemoteSettingsDialogVm = new NvrRemoteSettingsDialogVm(nvrService) { CancelCommand = CloseDialogCommand };
        // Closing the secure/unsecure choice runs AddSelectedNvr, which decides from CanSelect
        // whether to add.
        _selectIpAddressDialogVm = new SelectIpAddressDialogVm { CloseCommand = new DelegateCommand(AddSelectedNvr) };
        // Shared by remote settings, the add choice and alerts; ShowInDialog sets its content,
        // header, size and buttons on each use.
        _dialogVm = new DialogVm
        {
            Margin = new Thickness(0, 100, 0, 0),
            ShowHeader = true,
            ShowActionButtons = false,
            OkCommand = CloseDialogCommand,
            CancelCommand = CloseDialogCommand
        };
        _confirmDialogVm = new DialogVm
        {
            Margin = new Thickness(0, 200, 0, 0),
            Width = 400,
            Height = 200,
            ShowHeader = true,
            Header = "Delete",
            Content = new AlertVm { Content = _localeService.GetLocaleString("_confirmDelete_"), OkContent = "Yes", CancelContent = "No" },
            OkCommand = new DelegateCommand(DeleteCheckedNvrs),
            CancelCommand = new DelegateCommand(() => HideDialog(_confirmDialogVm))
        };

        // Registered so the section's dirty state includes edits made in either panel.
        RegisterObject(NvrPropertiesVm);
        RegisterObject(NvrArchiveDriveVm);
        Init();
    }

    public NvrPropertiesVm NvrPropertiesVm { get; }

    public NvrArchiveDriveVm NvrArchiveDriveVm { get; }

    public NvrRemoteSettingsDialogVm NvrRemoteSettingsDialogVm { get; }

    public ObservableCollection<NvrItem> Nvrs { get; } = new();

    public ObservableCollection<NvrDeviceDetailsVm> DiscoveredNvrs { get; } = new();

    /// <summary>
    /// A fresh snapshot on every read, in list order, which is by name after Load.
    /// </summary>
    private NvrItem[] CheckedNvrs => Nvrs.Where(v => v.IsSelected).ToArray();

    public ICommand CloseDialogCommand => _closeDialogCommand ??= new DelegateCommand(() => HideDialog(_dialogVm));

    /// <summary>
    /// The remote settings act on one NVR, so they open only while exactly one is checked.
    /// </summary>
    public ICommand RemoteSettingsCommand => _remoteSettingsCommand ??= new DelegateCommand(() =>
    {
        // The list pattern matches only an array of exactly one element; with none or several
        // checked, nothing opens.
        if (CheckedNvrs is not [var nvrItem])
            return;

        NvrRemoteSettingsDialogVm.LoadModel(nvrItem);
        ShowInDialog(NvrRemoteSettingsDialogVm, "Remote Settings", 480, 520);
    });

    public ICommand DiscoverCommand => _discoverCommand ??= new DelegateCommand(DiscoverNvrs);

    public ICommand RemoveCommand => _removeCommand ??= new DelegateCommand(() =>
    {
        if (CheckedNvrs.Any())
            ShowDialog(_confirmDialogVm);
    });

    /// <summary>
    /// Both plain NVR navigation and recording health navigation open this section.
    /// </summary>
    public override bool CanHandle(object context) =>
        context is ConfigTypeEnum type && (type == ConfigTypeEnum.NVR || type == ConfigTypeEnum.NvrRecordingHealth);

    /// <summary>
    /// An NVR id in the navigation (the dashboard's recording health) checks that NVR alone.
    /// </summary>
    public override async Task Handle(object metaInfo)
    {
        await _auditLogger.Log("ConfigNvr", "Navigation", "Click", "Clicked to: NVR");

        // An id that is not in the list leaves the checks as they are; otherwise each row's
        // assignment can trigger a panel reload.
        if (metaInfo is Guid id && Nvrs.FirstOrDefault(v => v.Id == id) is { } nvrItem)
        {
            foreach (var item in Nvrs)
                item.IsSelected = item == nvrItem;
        }
    }

    public override async Task Save(bool suppressSpinner)
    {
        ShowGlobalSpinner = !suppressSpinner;
        try
        {
            // Properties are saved only when edited, but the archive drive panel is always asked
            // to save and returns any error messages.
            if (NvrPropertiesVm.IsDirty)
                await NvrPropertiesVm.Save();

            var errors = await NvrArchiveDriveVm.Save();
            if (errors.Any())
            {
                // Errors are shown one per line, and the audit entry and reload still follow.
                ShowInDialog(new AlertVm { Content = string.Join(Environment.NewLine, errors), IsCancelVisible = false, OkContent = "Close" }, "Archive Drive", 400, 250);
            }

            await _auditLogger.Log("ConfigNvr", "Modification", "Update", "NVR modified");
            // The reload comes back through NvrStream, which rebuilds the list and the panels.
            _resourceService.LoadNvrs();
        }
        catch (Exception)
        {
        }
        finally
        {
            ShowGlobalSpinner = false;
        }
    }

    /// <summary>
    /// Re-reads the panels from the checked rows, which discards their unsaved edits.
    /// </summary>
    public override void Reset(bool suppressSpinner) => LoadPanels();

    public override void Dispose()
    {
        _disposables.Dispose();
        _statusSubscriptions.Dispose();
        base.Dispose();
    }

    protected override void OnLogin()
    {
        // Null and non-NVR entries are removed before Load runs on the dispatcher, where the bound
        // collection may be changed.
        _disposables.Add(_resourceService.NvrStream
            .Select(v => v.Where(n => n != null && n.ServerType == ServerType.NVR).ToList())
            .ObserveOn(Application.Current?.Dispatcher)
            .Subscribe(Load));
    }

    protected override void OnLogout()
    {
        // Clear disposes the subscriptions but keeps both containers usable, so the next OnLogin
        // can add to them again.
        _disposables.Clear();
        _statusSubscriptions.Clear();
        Nvrs.Clear();
        // With no rows left, the panels are loaded with an empty selection.
        LoadPanels();
    }

    /// <summary>
    /// Rebuilds the list from the server's NVRs and keeps the checked ones checked (the first NVR
    /// when none was). Each row follows its NVR's status events: Ready is online.
    /// </summary>
    private void Load(List<Nvr> nvrs)
    {
        // Checked ids are taken before the rows are replaced. For example, with B checked and a
        // new list of A, B and C, B stays checked and the panels load once; if B was deleted, A is
        // checked instead.
        var checkedIds = CheckedNvrs.Select(v => v.Id).ToList();
        _statusSubscriptions.Clear();
        foreach (var item in Nvrs)
            item.PropertyChanged -= NvrItem_PropertyChanged;
        Nvrs.Clear();

        foreach (var nvr in nvrs.OrderBy(v => v.Name))
        {
            // The check is set before the handler is attached, so building rows does not reload
            // the panels once per row.
            var item = new NvrItem(nvr) { IsSelected = checkedIds.Contains(nvr.Id) };
            _statusSubscriptions.Add(_resourceNotificationService.SubscribeResourceEvents(nvr.Id)
                .ObserveOn(Application.Current?.Dispatcher)
                .Subscribe(e => item.NvrStatus = e.EventState == EventState.Ready ? NvrStatus.Online : NvrStatus.Offline));
            item.PropertyChanged += NvrItem_PropertyChanged;
            Nvrs.Add(item);
        }

        // Checking the first NVR loads the panels through NvrItem_PropertyChanged.
        if (!Nvrs.Any(v => v.IsSelected) && Nvrs.FirstOrDefault() is { } first)
            first.IsSelected = true;
        else
            LoadPanels();
    }

    private void NvrItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Checking or unchecking any row reloads the panels, so clicking through several rows
        // reloads several times.
        if (e.PropertyName == nameof(NvrItem.IsSelected))
            LoadPanels();
    }

    /// <summary>
    /// The panels get every checked NVR; the archive drive panel reads the first one's storage.
    /// Unsaved edits of the earlier selection are dropped.
    /// </summary>
    private async void LoadPanels()
    {
        try
        {
            var nvrItems = CheckedNvrs;
            NvrPropertiesVm.LoadModel(nvrItems);
            // Storage is fetched only when exactly one NVR is checked; with none or several, the
            // archive panel gets null storage.
            var storage = nvrItems.Length == 1
                ? await _nvrService.GetRecordingStorage(nvrItems[0].Id, CancellationToken.None)
                : null;
            NvrArchiveDriveVm.LoadModel(storage, nvrItems);
            // Makes the values just loaded the baseline, so the section starts clean.
            ResetChangeStatus();
        }
        catch (Exception)
        {
        }
    }

    private async void DiscoverNvrs()
    {
        try
        {
            ShowGlobalSpinner = true;
            var devices = await _deviceDiscoveryService.GetDiscoveredNvrs(CancellationToken.None);
            // Previous discovery results are replaced, not merged.
            DiscoveredNvrs.Clear();
            foreach (var device in devices ?? [])
            {
                // The first endpoint supplies host, port and security; with no endpoints these
                // become null, 0 and unsecured, and DisplayText reads "Name ()".
                var endPoint = device.EndPoints?.FirstOrDefault();
                var vm = new NvrDeviceDetailsVm
                {
                    DeviceType = device.DeviceType,
                    Name = device.Name,
                    Uuid = device.Uuid,
                    Host = endPoint?.Host,
                    Port = endPoint?.Port ?? 0,
                    Secured = endPoint?.Secured ?? false,
                    DisplayText = $"{device.Name} ({endPoint?.Host})",
                    SelectIpAddressDialogCommand = new DelegateCommand<NvrDeviceDetailsVm>(ShowSelectIpAddress)
                };
                // Every endpoint host is offered as a choice, not just the first.
                vm.IPAddress.AddRange(device.EndPoints?.Select(v => v.Host) ?? []);
                DiscoveredNvrs.Add(vm);
            }
        }
        catch (Exception)
        {
        }
        finally
        {
            ShowGlobalSpinner = false;
        }
    }

    private void ShowSelectIpAddress(NvrDeviceDetailsVm nvrDeviceDetailsVm)
    {
        _nvrToAdd = nvrDeviceDetailsVm;
        _selectIpAddressDialogVm.NvrDeviceDetailsVm = nvrDeviceDetailsVm;
        // Reset so that closing the choice without selecting adds nothing.
        _selectIpAddressDialogVm.CanSelect = false;
        ShowInDialog(_selectIpAddressDialogVm, "Add NVR", 400, 250);
    }

    /// <summary>
    /// Runs when the secure/unsecure dialog closes; the NVR is added only once a choice was made.
    /// </summary>
    private async void AddSelectedNvr()
    {
        HideDialog(_dialogVm);
        // Nothing is added unless the choice dialog set CanSelect and a device was picked.
        if (!_selectIpAddressDialogVm.CanSelect || _nvrToAdd == null)
            return;

        try
        {
            ShowGlobalSpinner = true;
            var response = await _nvrService.AddNvr(_nvrToAdd.GetModel());
            // A null response also counts as success here, as only a non-null Error reports
            // failure.
            if (response?.Error == null)
            {
                // The added device leaves the discovered list; the NVR list itself arrives through
                // the reload.
                DiscoveredNvrs.Remove(_nvrToAdd);
                await _auditLogger.Log("ConfigNvr", "Modification", "Add", "NVR added");
                _resourceService.LoadNvrs();
            }
            else
            {
                ShowInDialog(new AlertVm { Content = response.Error.Message, IsCancelVisible = false, OkContent = "Close" }, "Add NVR", 400, 250);
            }
        }
        catch (Exception)
        {
        }
        finally
        {
            ShowGlobalSpinner = false;
        }
    }

    private async void DeleteCheckedNvrs()
    {
        HideDialog(_confirmDialogVm);
        try
        {
            ShowGlobalSpinner = true;
            // Deletes run concurrently; if any one fails, WhenAll throws after all finish, and the
            // audit and reload are skipped.
            await Task.WhenAll(CheckedNvrs.Select(v => _nvrService.DeleteNvr(v.Id)));
            await _auditLogger.Log("ConfigNvr", "Modification", "Delete", "NVR deleted");
            _resourceService.LoadNvrs();
        }
        catch (Exception)
        {
        }
        finally
        {
            ShowGlobalSpinner = false;
        }
    }

    private void ShowInDialog(object content, string header, double width, double height)
    {
        _dialogVm.Content = content;
        _dialogVm.Header = header;
        _dialogVm.Width = width;
        _dialogVm.Height = height;
        // Only alerts get the dialog's action buttons; other content brings its own.
        _dialogVm.ShowActionButtons = content is AlertVm;
        ShowDialog(_dialogVm);
    }
}
