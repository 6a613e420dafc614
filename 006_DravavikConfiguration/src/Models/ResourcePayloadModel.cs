/*
 * Holds a resource's name, description, encoder order and visibility flag.
 */
namespace Dravavik.Configuration.Models;

public class ResourcePayloadModel
{
    public string Description { get; set; }
    public string EncoderOrder { get; set; }
    public string Name { get; set; }
    public bool Visible { get; set; }
}
