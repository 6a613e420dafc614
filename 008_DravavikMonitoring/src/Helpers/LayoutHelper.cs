namespace Dravavik.Common.UI.Helpers;

/// <summary>
/// Reads a layout template key (LayoutTemplateKeys): Basic_Layout_9 has 9 cells and Basic_Layout_1_9
/// (one large, nine small) has 10.
/// </summary>
public static class LayoutHelper
{
    /// <summary>
    /// 0 for the VMDC wall, whose grid grows with its participants, and for an unknown key.
    /// </summary>
    public static int GetCellCount(string templateKey)
    {
        return templateKey != null && LayoutTemplateKeys.CellCounts.TryGetValue(templateKey, out var cells) ? cells : 0;
    }
}
