/*
 * Wraps a ResourceVm for the configuration module, passing it, and optionally a remove command,
 * straight to FloatingResourceVm without adding behaviour.
 */
using System.Windows.Input;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.ViewModels
{
    public class ConfigResourceContainerVm : FloatingResourceVm
    {
        public ConfigResourceContainerVm(ResourceVm resourceVm) : base(resourceVm)
        {
        }

        public ConfigResourceContainerVm(ResourceVm resourceVm, ICommand removeResourceCommand)
            : base(resourceVm, removeResourceCommand)
        {
        }
    }
}
