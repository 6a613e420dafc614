namespace Dravavik.Common.UI.Helpers;

/// <summary>
/// Keys of the layout templates a grid can take: a basic N-cell grid, N cells with one large cell
/// (Basic_Layout_1_N), horizontal, vertical and mixed splits, and the VMDC wall. Each key is also the
/// resource key of the layout's DataTemplate.
/// </summary>
public static class LayoutTemplateKeys
{
    public const string Basic_Layout_1 = nameof(Basic_Layout_1);
    public const string Basic_Layout_16 = nameof(Basic_Layout_16);
    public const string Basic_Layout_1_16 = nameof(Basic_Layout_1_16);
    public const string Basic_Layout_1_5 = nameof(Basic_Layout_1_5);
    public const string Basic_Layout_1_7 = nameof(Basic_Layout_1_7);
    public const string Basic_Layout_1_9 = nameof(Basic_Layout_1_9);
    public const string Basic_Layout_25 = nameof(Basic_Layout_25);
    public const string Basic_Layout_36 = nameof(Basic_Layout_36);
    public const string Basic_Layout_4 = nameof(Basic_Layout_4);
    public const string Basic_Layout_6 = nameof(Basic_Layout_6);
    public const string Basic_Layout_9 = nameof(Basic_Layout_9);
    public const string Horizontal_Layout_1_2 = nameof(Horizontal_Layout_1_2);
    public const string Horizontal_Layout_1_4 = nameof(Horizontal_Layout_1_4);
    public const string Horizontal_Layout_2 = nameof(Horizontal_Layout_2);
    public const string Mixed_Layout_1_12 = nameof(Mixed_Layout_1_12);
    public const string Mixed_Layout_1_3 = nameof(Mixed_Layout_1_3);
    public const string Mixed_Layout_2_4 = nameof(Mixed_Layout_2_4);
    public const string Mixed_Layout_2_8 = nameof(Mixed_Layout_2_8);
    public const string Mixed_Layout_3_4 = nameof(Mixed_Layout_3_4);
    public const string Vertical_Layout_10 = nameof(Vertical_Layout_10);
    public const string Vertical_Layout_1_2 = nameof(Vertical_Layout_1_2);
    public const string Vertical_Layout_1_4 = nameof(Vertical_Layout_1_4);
    public const string Vertical_Layout_2 = nameof(Vertical_Layout_2);
    public const string Vmdc_Layout = nameof(Vmdc_Layout);
}
