namespace Dravavik.Common.Models.Resources;

/// <summary>
/// A network device (camera, encoder, I/O box) registered on the server.
/// </summary>
public class Device
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public Credentials Credentials { get; set; }
}
