/*
 * Base view model that gives derived shell view models the shell module name and header key.
 */
using Dravavik.Common;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Bootstrapper.ViewModels;

public class ModuleVmBase : ViewModelBase
{
    public override string ModuleName { get; set; } = Modules.ShellModule;
  
    public override string ModuleHeaderKey { get; set; } = RegionHeaders.Dravavik;
}
