/*
 * A WPF user control for a rectangular mask placed through the Canvas.Top and Canvas.Left attached
 * properties. A mouse press records which operation follows: the MaskingOperationType held in the
 * Tag of the Border that was clicked, or Move. Callers then shift the control with SetTopLeft and
 * resize it with SetHeightWidth by deltas, and read position and size back through the Get
 * methods.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dravavik.Common.Models;

namespace Dravavik.Configuration.Controls
{
    public partial class MaskingControl : UserControl
    {
        /// <summary>
        /// Backs MaskRect so the mask's MaskArea can take part in bindings; it defaults to null.
        /// </summary>
        public static DependencyProperty MaskRectProperty =
            DependencyProperty.Register(nameof(MaskRect),
                                        typeof(MaskArea),
                                        typeof(MaskingControl),
                                        new PropertyMetadata(null));

        public MaskingControl()
        {
            InitializeComponent();
            MaskingOperationType = MaskingOperationType.New;
        }

        public MaskingOperationType MaskingOperationType { get; private set; }

        public MaskArea MaskRect
        {
            get => (MaskArea)GetValue(MaskRectProperty);
            set => SetValue(MaskRectProperty, value);
        }

        private void Operation_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A Border carrying a Tag selects its operation; a click on any other element, or on
            // an untagged Border, means Move.
            var target = e.OriginalSource as Border;

            if (target != null && target.Tag != null)
            {
                MaskingOperationType = (MaskingOperationType)target.Tag;
            }
            else
            {
                MaskingOperationType = MaskingOperationType.Move;
            }

            rdbMask.IsChecked = true;
        }

        public void SetTopLeft(double topDelta, double leftDelta)
        {
            var top = (double)GetValue(Canvas.TopProperty);
            var left = (double)GetValue(Canvas.LeftProperty);

            // Canvas.Top and Canvas.Left are NaN until first set, so an unplaced control starts
            // from 0.
            if (double.IsNaN(top)) top = 0;
            if (double.IsNaN(left)) left = 0;

            // SetCurrentValue changes the value without replacing any binding on the property.
            SetCurrentValue(Canvas.TopProperty, top + topDelta);
            SetCurrentValue(Canvas.LeftProperty, left + leftDelta);
        }

        public double GetTop()
        {
            return (double)(GetValue(Canvas.TopProperty) ?? 0);
        }

        public double GetLeft()
        {
            return (double)(GetValue(Canvas.LeftProperty) ?? 0);
        }

        public double GetHeight()
        {
            return (double)(GetValue(HeightProperty));
        }

        public double GetWidth()
        {
            return (double)(GetValue(WidthProperty));
        }

        public void SetHeightWidth(double height, double width)
        {
            // With Width unset (NaN) and a delta of 20, w is 20; if either result is negative,
            // both sizes stay unchanged.
            var w = (double.IsNaN(Width) ? 0 : Width) + width;

            // Do not allow negative dimensions.
            if (w < 0) return; 

            var h = (double.IsNaN(Height) ? 0 : Height) + height;

            // Do not allow negative dimensions.
            if (h < 0) return; 

            SetCurrentValue(HeightProperty, h);
            SetCurrentValue(WidthProperty, w);
        }

        public void UpdateRectArea(MaskArea maskArea)
        {
            MaskRect = maskArea;
        }

        public void Dispose()
        {
        }
    }
}
