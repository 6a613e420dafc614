/*
 * Common base for dashboard module view models. It fixes the module name and header key and
 * fetches the dashboard-category audit logger before any derived constructor runs, so BrowserVm
 * can use it there.
 */
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Dashboard.ViewModels;

public class ModuleVmBase : ViewModelBase
{
    protected IAuditLogger _auditLogger;
    public override string ModuleName { get; set; } = ModuleNames.DashboardModule;
    public override string ModuleHeaderKey { get; set; } = "Dashboard";

    public ModuleVmBase()
    {
        _auditLogger = _loggerFactory.GetAuditLogger(LoggerCategory.DashboardLogger);
        SubscribeLocaleChange();
    }
}
