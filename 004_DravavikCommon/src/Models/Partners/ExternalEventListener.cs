namespace Dravavik.Common.Models.Partners;

/// <summary>
/// A listener the server runs for events sent by outside systems.
/// </summary>
public class ExternalEventListener
{
    public string Id { get; set; }
    public string Name { get; set; }
}
