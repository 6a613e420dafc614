/*
 * Draws filled rectangles over the grid, one for each MaskData entry, and positions each by
 * mapping the entry's area coordinates onto the grid's current pixel size. Nothing is drawn until
 * the Loaded handler sets _loaded, so property changes before that are ignored and Loaded draws
 * once if masking is enabled. Later changes to MaskData or MaskEnable clear the grid and redraw
 * from the current list. Every redraw empties all children of the grid.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Dravavik.Common.Models;

namespace Dravavik.Common.UI.Controls;

public class ThumbnailMaskControl : Grid
{

    #region var

    /// <summary>
    /// Set only by the first Loaded event; until then both property callbacks return without
    /// touching the children.
    /// </summary>
    private bool _loaded = false;

    #endregion

    #region DP

    /// <summary>
    /// The registered name "MaskData" differs from the field name; changing this property later
    /// redraws the mask when it is enabled.
    /// </summary>
    public static readonly DependencyProperty MaskInfoProperty = DependencyProperty.Register("MaskData", typeof(IList<MaskData>), typeof(ThumbnailMaskControl), new PropertyMetadata(null, (o, e) =>
    {
        var info = o as ThumbnailMaskControl;
        // Setting a new list while masking is disabled draws nothing; the list is drawn later when
        // MaskEnable becomes true.
        if (info == null || !info._loaded || !info.MaskEnable)
            return;
        info.ResetMaskRect();
        if (info.MaskData?.Any() == true)
            info.AddMaskLayout(info.MaskData.ToList());
    }));

    public static readonly DependencyProperty MaskEnableProperty = DependencyProperty.Register("MaskEnable", typeof(bool), typeof(ThumbnailMaskControl), new PropertyMetadata(false, (o, e) =>
    {
        var info = o as ThumbnailMaskControl;

        if (!info._loaded) //未加载完不触发
            return;

        if ((bool)e.NewValue)
        {
            //启用绘制
            if (info.MaskData?.Any() == true)
            {
                info.ResetMaskRect();
                info.AddMaskLayout(info.MaskData.ToList());
            }
            else
            {
                info.ResetMaskRect();
            }
        }
        else
        {
            //清空
            info.ResetMaskRect();
        }
    }));



    #endregion

    #region 构造

    public ThumbnailMaskControl()
    {
        Loaded += ThumbnailMaskControl_Loaded;
    }

    #endregion



    #region 属性

    public IList<MaskData> MaskData
    {
        get => (IList<MaskData>)GetValue(MaskInfoProperty);
        set => SetValue(MaskInfoProperty, value);
    }



    public bool MaskEnable
    {
        get => (bool)GetValue(MaskEnableProperty);
        set => SetValue(MaskEnableProperty, value);
    }


    #endregion

    #region 事件

    /// <summary>
    /// The flag check keeps repeated Loaded events from drawing the same masks twice.
    /// </summary>
    private void ThumbnailMaskControl_Loaded(object sender, RoutedEventArgs e)
    {
        if (!_loaded)
        {
            _loaded = true;
            if (MaskData?.Any() == true && MaskEnable)
            {
                //如果启用了 绘制mask
                AddMaskLayout(MaskData.ToList());
            }
        }
    }


    #endregion

    #region 方法


    private void AddMaskLayout(List<MaskData> maskData)
    {
        // A layout pass runs first so that ActualWidth and ActualHeight, read in
        // CalculateMaskRect, reflect the grid's current size.
        UpdateLayout();
        maskData.ForEach(v =>
        {
            DrawMaskRectangle(v);
        });
    }

    /// <summary>
    /// Area values are relative to the grid centre, with X running right and Y running up. For a
    /// 200x100 grid with Left -0.5, Top 0.5, Right 0.5 and Bottom -0.5, the result is left 50, top
    /// 25, right 150 and bottom 75, giving Rect(50, 25, 100, 50). Right must not be less than Left
    /// and Top not less than Bottom, because Rect rejects negative sizes.
    /// </summary>
    private Rect CalculateMaskRect(MaskData maskData)
    {
        double halfWidth = base.ActualWidth / 2.0;
        double halfHeight = base.ActualHeight / 2.0;

        //Left
        double rectLeft = halfWidth + halfWidth * maskData.Area.Left;
        double rectTop = halfHeight - halfHeight * maskData.Area.Top;

        //Right
        double rectRight = halfWidth + halfWidth * maskData.Area.Right;
        double rectBottom = halfHeight - halfHeight * maskData.Area.Bottom;

        //Area
        double rectWidth = rectRight - rectLeft;
        double rectHeight = rectBottom - rectTop;

        return new Rect(rectLeft, rectTop, rectWidth, rectHeight);
    }



    private void DrawMaskRectangle(MaskData maskData)
    {
        Rect rect = CalculateMaskRect(maskData);

        // A Grid has no absolute coordinates, so top-left alignment plus a left and top margin
        // places the rectangle. Only Recognition masks use their Color string; every other type is
        // drawn gray.
        Rectangle rectangle = new Rectangle
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            Width = rect.Width,
            Height = rect.Height,
            Fill = new SolidColorBrush((maskData.MaskType == MaskType.Recognition ? (Color)ColorConverter.ConvertFromString(maskData.Color) : Colors.Gray)),
            Margin = new Thickness(rect.Left, rect.Top, 0, 0)
        };

        base.Children.Add(rectangle);
    }


    /// <summary>
    /// This removes every child of the grid, not only the mask rectangles.
    /// </summary>
    private void ResetMaskRect()
    {
        if (base.Children.Count > 0)
            base.Children.Clear();
    }
    #endregion
}
