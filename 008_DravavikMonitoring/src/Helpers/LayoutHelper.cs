using System.Text.RegularExpressions;

namespace Dravavik.Common.UI.Helpers;

/// <summary>
/// Reads a layout template key (LayoutTemplateKeys): its numbers are the cells of its parts, so
/// Basic_Layout_9 has 9 cells and Basic_Layout_1_9 (one large, nine small) has 10.
/// </summary>
public static class LayoutHelper
{
    /// <summary>
    /// 0 for a key without numbers, such as the VMDC wall, whose grid grows with its participants.
    /// </summary>
    public static int GetCellCount(string templateKey)
    {
        return string.IsNullOrWhiteSpace(templateKey) || Guid.TryParse(templateKey, out _)
            ? 0
            : Regex.Matches(templateKey, "[0-9]+").Sum(m => int.Parse(m.Value));
    }
}
