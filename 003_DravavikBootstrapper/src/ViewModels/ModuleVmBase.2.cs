/*
 * Gives derived view models shell-module defaults for the overridden module name and header key
 * properties.
 */
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Bootstrapper.ViewModels
{
    public class ModuleVmBase : ViewModelBase
    {
        /// <summary>
        /// Both overrides have setters, so an instance can replace these defaults after
        /// construction.
        /// </summary>
        public override string ModuleName { get; set; } = Common.Modules.ShellModule;
        public override string ModuleHeaderKey { get; set; } = Common.RegionHeaders.Dravavik;
    }
}
