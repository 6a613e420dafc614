namespace Dravavik.Common.UI.Helpers;

/// <summary>
/// Keys of the layout templates a grid can take: a basic N-cell grid, N cells with one large cell
/// (Basic_Layout_1_N), horizontal, vertical and mixed splits, and the VMDC wall. Each key is the
/// layout's id, as views and PLC commands name it, and the resource key of the layout's
/// DataTemplate. The ids are the project's own: no file holds the server's.
/// </summary>
public static class LayoutTemplateKeys
{
    public const string Basic_Layout_1 = "a0000000-0000-0000-0000-000000000001";
    public const string Basic_Layout_16 = "a0000000-0000-0000-0000-000000000002";
    public const string Basic_Layout_1_16 = "a0000000-0000-0000-0000-000000000003";
    public const string Basic_Layout_1_5 = "a0000000-0000-0000-0000-000000000004";
    public const string Basic_Layout_1_7 = "a0000000-0000-0000-0000-000000000005";
    public const string Basic_Layout_1_9 = "a0000000-0000-0000-0000-000000000006";
    public const string Basic_Layout_25 = "a0000000-0000-0000-0000-000000000007";
    public const string Basic_Layout_36 = "a0000000-0000-0000-0000-000000000008";
    public const string Basic_Layout_4 = "a0000000-0000-0000-0000-000000000009";
    public const string Basic_Layout_6 = "a0000000-0000-0000-0000-000000000010";
    public const string Basic_Layout_9 = "a0000000-0000-0000-0000-000000000011";
    public const string Horizontal_Layout_1_2 = "a0000000-0000-0000-0000-000000000012";
    public const string Horizontal_Layout_1_4 = "a0000000-0000-0000-0000-000000000013";
    public const string Horizontal_Layout_2 = "a0000000-0000-0000-0000-000000000014";
    public const string Mixed_Layout_1_12 = "a0000000-0000-0000-0000-000000000015";
    public const string Mixed_Layout_1_3 = "a0000000-0000-0000-0000-000000000016";
    public const string Mixed_Layout_2_4 = "a0000000-0000-0000-0000-000000000017";
    public const string Mixed_Layout_2_8 = "a0000000-0000-0000-0000-000000000018";
    public const string Mixed_Layout_3_4 = "a0000000-0000-0000-0000-000000000019";
    public const string Vertical_Layout_10 = "a0000000-0000-0000-0000-000000000020";
    public const string Vertical_Layout_1_2 = "a0000000-0000-0000-0000-000000000021";
    public const string Vertical_Layout_1_4 = "a0000000-0000-0000-0000-000000000022";
    public const string Vertical_Layout_2 = "a0000000-0000-0000-0000-000000000023";
    public const string Vmdc_Layout = "a0000000-0000-0000-0000-000000000024";

    /// <summary>
    /// The cells of each layout: one per number of its name (Basic_Layout_1_9, one large and nine
    /// small, has 10); the VMDC wall has none, its grid grows with its participants.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, int> CellCounts = new Dictionary<string, int>
    {
        [Basic_Layout_1] = 1,
        [Basic_Layout_16] = 16,
        [Basic_Layout_1_16] = 17,
        [Basic_Layout_1_5] = 6,
        [Basic_Layout_1_7] = 8,
        [Basic_Layout_1_9] = 10,
        [Basic_Layout_25] = 25,
        [Basic_Layout_36] = 36,
        [Basic_Layout_4] = 4,
        [Basic_Layout_6] = 6,
        [Basic_Layout_9] = 9,
        [Horizontal_Layout_1_2] = 3,
        [Horizontal_Layout_1_4] = 5,
        [Horizontal_Layout_2] = 2,
        [Mixed_Layout_1_12] = 13,
        [Mixed_Layout_1_3] = 4,
        [Mixed_Layout_2_4] = 6,
        [Mixed_Layout_2_8] = 10,
        [Mixed_Layout_3_4] = 7,
        [Vertical_Layout_10] = 10,
        [Vertical_Layout_1_2] = 3,
        [Vertical_Layout_1_4] = 5,
        [Vertical_Layout_2] = 2,
        [Vmdc_Layout] = 0,
    };
}
