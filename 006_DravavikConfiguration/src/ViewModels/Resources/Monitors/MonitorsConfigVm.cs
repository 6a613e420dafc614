/*
 * Keeps a sorted copy of the alarm monitors that the resource stream pushes and shows them in a
 * list. The selected monitor's name, alarm mode and auto layout are copied into editable
 * properties. Setting SelectedMonitor reloads those fields and clears the dirty state, and
 * IsChanged compares the fields with the model to mark the section dirty. Save sends the edits to
 * the monitor service and writes them into the model only when a result comes back. Delete removes
 * a monitor locally only after the service confirms, then selects again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Services.Resources;

namespace Dravavik.Configuration.ViewModels.Resources.Monitors;

/// <summary>
/// The monitors section: the alarm monitors of the resource stream in a list, the selected one's
/// name, alarm mode and auto layout edited and saved through IConfigMonitorService.UpdateMonitor;
/// delete goes through DeleteMonitor.
/// </summary>
internal class MonitorsConfigVm : ConfigSectionBaseVm
{
    private readonly IConfigMonitorService _configMonitorService;
    private readonly IDisposable _subscription;
    /// <summary>
    /// _monitors holds the latest stream emission, and Monitors holds a copy taken by Load, so a
    /// new emission reaches the list only when the section reloads.
    /// </summary>
    private List<ResourceModel> _monitors = new();
    private List<ResourceModel> _monitorList = new();
    private ResourceModel _selectedMonitor;
    private string _monitorName;
    private bool _isEnable;
    private bool _isAutoLayout;
    private ICommand _deleteCommand;

    public MonitorsConfigVm(IResourceService resourceService, IConfigMonitorService configMonitorService)
    {
        DisplayName = "Monitors";
        IconKey = ConfigIconKeys.Monitors;
        SectionCategory = SectionCategory.Resources;
        Order = 13;
        _configMonitorService = configMonitorService;
        // Each edited property counts as changed according to IsChanged, which checks all three
        // against the selected model.
        RegisterProp(nameof(MonitorName), IsChanged);
        RegisterProp(nameof(IsEnable), IsChanged);
        RegisterProp(nameof(IsAutoLayout), IsChanged);
        // Each emission replaces the list, sorted by monitor name. While the section is selected,
        // it reloads and keeps the current selection by Id, or falls back to the first monitor if
        // that one is gone.
        _subscription = resourceService.AlarmResourceStream.Subscribe(s =>
        {
            _monitors = s.OrderBy(v => v.MonitorName).ToList();
            if (IsSelected)
            {
                // The stream may emit off the UI thread.
                Application.Current?.Dispatcher?.BeginInvoke(() => Load(SelectedMonitor?.Id));
            }
        });
    }

    public List<ResourceModel> Monitors
    {
        get => _monitorList;
        private set => SetProperty(ref _monitorList, value);
    }

    public ResourceModel SelectedMonitor
    {
        get => _selectedMonitor;
        // Selecting a monitor overwrites the edit fields from it, so unsaved edits of the previous
        // monitor are dropped.
        set => SetProperty(ref _selectedMonitor, value, LoadSelected);
    }

    public string MonitorName
    {
        get => _monitorName;
        set => SetProperty(ref _monitorName, value);
    }

    public bool IsEnable
    {
        get => _isEnable;
        set => SetProperty(ref _isEnable, value);
    }

    public bool IsAutoLayout
    {
        get => _isAutoLayout;
        set => SetProperty(ref _isAutoLayout, value);
    }

    public ICommand DeleteCommand => _deleteCommand ??= new DelegateCommand(ExecuteDeleteCommand);

    public override bool CanHandle(object context)
    {
        return context is ConfigTypeEnum.AlarmMonitor;
    }

    public override async Task Handle(object metaInfo)
    {
        // A metaInfo that is not a Guid selects the first monitor.
        Load(metaInfo as Guid?);
        await _auditLogger.Log("ConfigMonitors", "Navigation", "Click", $"Clicked to: {nameof(ConfigIconKeys.Monitors)}");
    }

    private void Load(Guid? selectId = null)
    {
        Monitors = _monitors.ToList();
        // With no matching Id, or none given, the first monitor is selected. An empty list leaves
        // SelectedMonitor null, which clears the name and sets both flags to false.
        SelectedMonitor = _monitors.FirstOrDefault(v => v.Id == selectId) ?? _monitors.FirstOrDefault();
    }

    private void LoadSelected()
    {
        // The flag is raised around the copy so these assignments are not taken as user edits.
        // ResetChangeStatus then marks the section unchanged.
        _suppressDirtyChanges = true;
        MonitorName = SelectedMonitor?.MonitorName;
        IsEnable = SelectedMonitor?.IsEnable ?? false;
        IsAutoLayout = SelectedMonitor?.IsAutoLayout ?? false;
        _suppressDirtyChanges = false;
        ResetChangeStatus();
    }

    private bool IsChanged()
    {
        // With no monitor selected, nothing counts as changed.
        return SelectedMonitor != null && (MonitorName != SelectedMonitor.MonitorName
            || IsEnable != SelectedMonitor.IsEnable || IsAutoLayout != SelectedMonitor.IsAutoLayout);
    }

    public override async Task Save(bool suppressSpinner)
    {
        if (SelectedMonitor == null) return;
        ShowGlobalSpinner = !suppressSpinner;
        // The edited name goes into both MonitorName and Name of the request.
        var request = ConfigMonitorService.GetMonitorInfoModel(SelectedMonitor);
        request.MonitorName = request.Name = MonitorName;
        request.IsEnable = IsEnable;
        request.IsAutoLayout = IsAutoLayout;
        var updated = await _configMonitorService.UpdateMonitor(request);
        ShowGlobalSpinner = false;
        // Only a non-null result counts as success. The edits are then written into the model, so
        // IsChanged compares against the saved values. A null result keeps the edits and leaves
        // the section dirty, though the spinner is hidden in both cases.
        if (updated != null)
        {
            SelectedMonitor.MonitorName = MonitorName;
            SelectedMonitor.IsEnable = IsEnable;
            SelectedMonitor.IsAutoLayout = IsAutoLayout;
            ResetChangeStatus();
            await _auditLogger.Log("ConfigMonitors", "Modification", "Update", MonitorName);
        }
    }

    public override void Reset(bool suppressSpinner)
    {
        // Copies the model's values back over the edit fields, which drops unsaved edits.
        LoadSelected();
    }

    private async void ExecuteDeleteCommand()
    {
        // The monitor is captured before the await, so the one removed and logged is the one the
        // delete began with, even if the selection changes meanwhile.
        var monitor = SelectedMonitor;
        if (monitor == null) return;
        try
        {
            if (await _configMonitorService.DeleteMonitor(monitor.Id.ToString()))
            {
                _monitors.Remove(monitor);
                // Load without an Id selects the first remaining monitor.
                Load();
                await _auditLogger.Log("ConfigMonitors", "Modification", "Delete", monitor.MonitorName);
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }

    public override void Dispose()
    {
        // Stops the stream, so it no longer reloads this section.
        _subscription.Dispose();
        base.Dispose();
    }
}
