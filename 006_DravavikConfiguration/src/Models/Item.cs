/*
 * A name and value option with selected and enabled flags.
 */
namespace Dravavik.Configuration.Models;

public class Item
{
    public Item()
    {
        // New items start enabled, and IsSelected stays false until set.
        IsEnabled = true;
    }

    public string Name { get; set; }
    public string Value { get; set; }
    public bool IsSelected { get; set; }
    public bool IsEnabled { get; set; }
}
