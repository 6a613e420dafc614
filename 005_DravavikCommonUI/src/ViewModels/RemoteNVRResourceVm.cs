using Dravavik.Common.UI.Helpers.ResourceVmVisitor;

namespace Dravavik.Common.UI.ViewModels;

/// <summary>
/// A tile of a remote recorder's channel, as the strategy visitor sees it.
/// </summary>
public class RemoteNVRResourceVm : VideoResourceVm
{
    public Status ResourceAvailability { get; set; }

    public Status ConnectionStatus { get; set; }

    public override void Accept(ResourceVmVisitor visitor) => visitor.Visit(this);
}
