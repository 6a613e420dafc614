/*
 * Panel shown when a museum search or episode search finds nothing.
 */
using System.Windows.Input;

namespace Dravavik.Search.ViewModels;

public class NoResultVm : ModuleVmBase
{
    public ICommand TryAgainCommand { get; set; }
}
