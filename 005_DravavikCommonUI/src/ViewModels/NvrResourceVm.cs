using Dravavik.Common.UI.Helpers.ResourceVmVisitor;

namespace Dravavik.Common.UI.ViewModels;

/// <summary>
/// A tile played from the recorder (NVR); the strategy visitor plays it from there while the
/// recorder reports no device status.
/// </summary>
public class NvrResourceVm : VideoResourceVm
{
    public Status? NvrDeviceStatus { get; set; }

    public override void Accept(ResourceVmVisitor visitor) => visitor.Visit(this);
}
