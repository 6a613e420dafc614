namespace Dravavik.Common.UI.ViewModels;

/// <summary>
/// A relay output tile.
/// </summary>
public class RelayResourceVm : ResourceVm
{
}
