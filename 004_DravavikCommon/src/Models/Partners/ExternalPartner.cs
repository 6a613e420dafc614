namespace Dravavik.Common.Models.Partners;

/// <summary>
/// A partner system (video analytics, access control, ...) connected to the server.
/// </summary>
public class ExternalPartner
{
    public string Id { get; set; }
    public string Name { get; set; }
}
