/*
 * Details view model with only an empty parameterless constructor.
 */
namespace Dravavik.Configuration.ViewModels.Resources.EventsFramework;

internal class EFDetailsVm
{
    public EFDetailsVm()
    {
    }
}
