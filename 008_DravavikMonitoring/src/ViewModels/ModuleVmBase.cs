using Dravavik.Common.UI.ViewModels;
using Dravavik.Monitoring;
using Dravavik.Common;
namespace Dravavik.Monitoring.ViewModels;
public class ModuleVmBase : ViewModelBase
{
    /// <summary>
    /// Every derived monitoring view model reports the monitoring module unless it overrides this.
    /// </summary>
    public override string ModuleName { get; set; } = Modules.MonitoringModule;

    public override string ModuleHeaderKey { get; set; } = "Monitoring";

    private int _monitorId;

    /// <summary>
    /// The number of the monitor the view model's window shows; 0 until one is assigned.
    /// </summary>
    public int MonitorId
    {
        get => _monitorId;
        set => SetProperty(ref _monitorId, value);
    }
}
