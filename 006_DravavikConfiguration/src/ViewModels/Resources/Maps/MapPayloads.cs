namespace Dravavik.Configuration.ViewModels.Resources.Maps;

/// <summary>
/// The item selected on the map page, with the style it has now (highlight: shape, opacity as a
/// fraction string, colour; sticky note: font, size such as "12px", colour).
/// </summary>
public class MapFeaturePayload
{
    public string Id { get; set; }
    public string Type { get; set; }
    public string Shape { get; set; }
    public string Opacity { get; set; }
    public string Color { get; set; }
    public string FontName { get; set; }
    public string FontSize { get; set; }
}

/// <summary>
/// The item double-clicked on the map page and its text.
/// </summary>
public class FeaturePostionPayload
{
    public string Id { get; set; }
    public string Type { get; set; }
    public string Text { get; set; }
}

/// <summary>
/// The item the map page asks to delete ("linkedMapFeature", "stickyNoteFeature"); the answer is
/// sent back with it.
/// </summary>
public class ConfirmationPayload
{
    public string Id { get; set; }
    public string Type { get; set; }
}

/// <summary>
/// A resource's new icon as the map page shows it.
/// </summary>
public class ResourceIconPayload
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Src { get; set; }
    public string Type { get; set; }
}
