namespace Dravavik.Common.Models.Resources;

/// <summary>
/// A network video recorder registered on the server.
/// </summary>
public class Nvr
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public Credentials Credentials { get; set; }
}
