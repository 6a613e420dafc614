using Dravavik.Common.UI.Helpers.ResourceVmVisitor;

namespace Dravavik.Common.UI.ViewModels;

/// <summary>
/// A camera tile as the strategy visitor sees it: where it can be reached and how it is connected.
/// </summary>
public class CameraResourceVm : VideoResourceVm
{
    public Status ResourceAvailability { get; set; }

    public Status ConnectionStatus { get; set; }

    public override void Accept(ResourceVmVisitor visitor) => visitor.Visit(this);
}
