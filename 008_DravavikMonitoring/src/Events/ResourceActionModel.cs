namespace Dravavik.Common.UI.ViewModels;

/// <summary>
/// A resource to place (Data) and the resource whose action asked for it (Sender).
/// </summary>
public class ResourceActionModel
{
    public ResourceVm Data { get; set; }
    public ResourceVm Sender { get; set; }
}
