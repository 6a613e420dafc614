namespace Dravavik.Common.UI.ViewModels;

/// <summary>
/// A digital input tile.
/// </summary>
public class DigitalResourceVm : ResourceVm
{
}
