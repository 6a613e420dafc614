namespace Dravavik.Common.Models;

public class MaskInfo
{
    /// <summary>
    /// Whether the player draws the resource's privacy masks.
    /// </summary>
    public bool MaskFlag { get; set; }
}
