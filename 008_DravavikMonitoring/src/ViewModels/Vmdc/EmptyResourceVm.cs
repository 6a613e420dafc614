using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Monitoring.ViewModels.Vmdc;

/// <summary>
/// Placeholder of a VMDC grid cell that no participant holds yet.
/// </summary>
public class EmptyResourceVm : ResourceVm
{
}
