namespace Dravavik.Common.UI.ViewModels;

/// <summary>
/// A facial recognition sensor tile; FRResourceControl shows it.
/// </summary>
public class FRResourceVm : ResourceVm
{
}
