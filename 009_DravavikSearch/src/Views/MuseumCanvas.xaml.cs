/*
 * Lets the user paint or erase cells on a 28-row by 88-column grid with a 1x1, 2x2 or 4x4 brush,
 * and turns the pattern into a search query. The constructor builds one Border per cell and keeps
 * them in a row-major list of lists. Mouse-down and drag-over events go to one painting handler,
 * which sets each covered cell's background and Tag. Tag marks a cell for encoding, while the
 * search command's availability checks the background brush. Executing the search packs each row
 * into eleven 8-bit values and passes them to the search button's command.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Prism.Commands;
using Dravavik.Common.Models;

namespace Dravavik.Search.Views
{
    public partial class MuseumCanvas : UserControl
    {
        public static readonly DependencyProperty SearchCommandProperty = DependencyProperty.Register("SearchCommand",
            typeof(DelegateCommand), typeof(MuseumCanvas), new PropertyMetadata(null));

        public static readonly DependencyProperty ShowGridLinesProperty = DependencyProperty.Register("ShowGridLines",
            typeof(bool), typeof(MuseumCanvas), new PropertyMetadata(false));
        
        /// <summary>
        /// Toggling erase mode only swaps the grid cursor; whether a click paints or clears is read
        /// from ShouldErase each time a cell is clicked.
        /// </summary>
        public static readonly DependencyProperty ShouldEraseProperty = DependencyProperty.Register("ShouldErase",
            typeof(bool), typeof(MuseumCanvas), new PropertyMetadata(false, (o,e) =>
            {
                (o as MuseumCanvas).SetCursor((bool)e.NewValue);
            }));
        
        /// <summary>
        /// A new image URL clears every cell and re-evaluates whether searching is allowed, so a
        /// pattern drawn for one image does not carry over to the next.
        /// </summary>
        public static readonly DependencyProperty ImageUrlProperty = DependencyProperty.Register("ImageUrl", typeof(string),
            typeof(MuseumCanvas), new PropertyMetadata(null, (o,e) => {
                (o as MuseumCanvas).btnClearAll_Click(null, null);
                (o as MuseumCanvas).SearchCommand.RaiseCanExecuteChanged();
            }));

        public static readonly DependencyProperty ShowSettingProperty = DependencyProperty.Register("ShowSetting",
            typeof(bool), typeof(MuseumCanvas), new PropertyMetadata(false));

        public static readonly DependencyProperty ShowGridLineControlsProperty = DependencyProperty.Register("ShowGridLineControls",
            typeof(bool), typeof(MuseumCanvas), new PropertyMetadata(false));
        
        public static readonly DependencyProperty MaskInfoProperty = DependencyProperty.Register(nameof(MaskData),
            typeof(IList<MaskData>), typeof(MuseumCanvas),
            new PropertyMetadata(null));

        public static readonly DependencyProperty MaskEnableProperty = DependencyProperty.Register(nameof(MaskEnable),
            typeof(bool), typeof(MuseumCanvas),
            new PropertyMetadata(false));


        public DelegateCommand SearchCommand
        {
            get => (DelegateCommand)GetValue(SearchCommandProperty);
            set => SetValue(SearchCommandProperty, value);
        }

        public bool ShowGridLines
        {
            get => (bool)GetValue(ShowGridLinesProperty);
            set => SetValue(ShowGridLinesProperty, value);
        }
        
        public bool ShouldErase
        {
            get => (bool)GetValue(ShouldEraseProperty);
            set => SetValue(ShouldEraseProperty, value);
        }
        
        public string ImageUrl
        {
            get => (string)GetValue(ImageUrlProperty);
            set => SetValue(ImageUrlProperty, value);
        }
        
        public bool ShowSetting
        {
            get => (bool)GetValue(ShowSettingProperty);
            set => SetValue(ShowSettingProperty, value);
        }
        
        public bool ShowGridLineControls
        {
            get => (bool)GetValue(ShowGridLineControlsProperty);
            set => SetValue(ShowGridLineControlsProperty, value);
        }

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

        /// <summary>
        /// Each brush constant equals the number of cells it covers; GetChildrenToPaint switches on
        /// these values, so they must stay distinct.
        /// </summary>
        const int BrushSize_1x1 = 1;
        const int BrushSize_2x2 = 4; // = 2x2
        const int BrushSize_4x4 = 16;
        private const int rowCount = 28;
        /// <summary>
        /// The column count must stay a multiple of 8, because CalcBitValue reads eight cells at a
        /// time with GetRange, which would throw on a short final group.
        /// </summary>
        private const int colCount = 88; // 352 / 4 = 88
        
        private Cursor _paintCursor;
        private Cursor _clearCursor;
        private Brush colorBrush;
        private Brush transparenBrush;
        /// <summary>
        /// Row-major: matrix[r][c] is the Border at grid row r and column c, filled once by the
        /// constructor.
        /// </summary>
        private List<List<Border>> matrix = new List<List<Border>>(rowCount);
        private int _selectedBrushSize;

        public MuseumCanvas()
        {
            InitializeComponent();
            // The command is created first because the property callbacks and click handlers call
            // RaiseCanExecuteChanged on it.
            SearchCommand = new DelegateCommand(ExecuteSearch, CanSearch);
            colorBrush = TryFindResource("brush") as Brush;
            transparenBrush = Brushes.Transparent;
            _paintCursor = (TryFindResource("PaintTb") as TextBlock)?.Cursor ?? Cursors.Arrow;
            _clearCursor = (TryFindResource("ClearTb") as TextBlock)?.Cursor ?? Cursors.Arrow;
            SelectedBrushSize = BrushSize_1x1;
            ChangeColor(Colors.Red);
            // Builds 88 equal-width columns and 28 equal-height rows, then one Border per cell;
            // its Grid row and column values are how the mouse handlers recover the cell's
            // position.
            for (int i = 0; i < colCount; i++)
                grid.ColumnDefinitions.Add(new ColumnDefinition());
            for (int i = 0; i < rowCount; i++)
                grid.RowDefinitions.Add(new RowDefinition());
            for (int i = 0; i < rowCount; i++)
            {
                matrix.Add(new List<Border>());
                for (int j = 0; j < colCount; j++)
                {
                    var rect = new Border()
                    {
                        DataContext = this,
                    };
                    rect.MouseEnter += L_MouseEnter;
                    rect.MouseDown += Rectangle_MouseDown;
                    rect.SetValue(Grid.ColumnProperty, j);
                    rect.SetValue(Grid.RowProperty, i);
                    grid.Children.Add(rect);
                    matrix[i].Add(rect);
                }
            }

            SetCursor(false);
        }

        public int SelectedBrushSize
        {
            get => _selectedBrushSize;
            set => _selectedBrushSize = value;
        }

        private void SetCursor(bool clearBrush)
        {
            grid.Cursor = clearBrush ? _clearCursor : _paintCursor;
        }

        /// <summary>
        /// Dragging with the left button held paints each cell the pointer enters; passing null
        /// event arguments works because the painting handler never reads them.
        /// </summary>
        private void L_MouseEnter(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Rectangle_MouseDown(sender, null);
            }
        }
        
        /// <summary>
        /// Expands the clicked cell to the brush footprint and paints or erases every covered cell
        /// inside the grid. Painting sets the shared colour brush and Tag true; erasing sets the
        /// transparent brush and a null Tag, which leaves the cell out of the encoded query.
        /// </summary>
        private void Rectangle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border b = sender as Border;
            int row = (int)b.GetValue(Grid.RowProperty);
            int col = (int)b.GetValue(Grid.ColumnProperty);

            var result = GetChildrenToPaint(_selectedBrushSize, row, col);
            result.ForEach(v =>
            {
                var border = GetBorder(v.r, v.c);
                if (border != null)
                {
                    if (ShouldErase)
                    {
                        border.Background = transparenBrush;
                        border.Tag = null;
                    }
                    else
                    {
                        border.Background = colorBrush;
                        border.Tag = true;
                    }
                }
            });
            this.SearchCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Returns (column, row) pairs. The 2x2 brush puts the clicked cell at its top-left; the
        /// 4x4 brush reaches one cell up and left and two down and right, so a click at column 5,
        /// row 3 covers columns 4 to 7 and rows 2 to 5. Any other size yields only the clicked
        /// cell.
        /// </summary>
        private List<(int c, int r)> GetChildrenToPaint(int size, int r, int c)
        {
            switch (size)
            {
                case BrushSize_2x2:
                    return new List<(int c, int r)>()
                    {
                        (c, r), (c + 1, r), (c, r + 1), (c + 1, r + 1)
                    };
                case BrushSize_4x4:
                    return new List<(int c, int r)>()
                    {
                        (c - 1, r - 1), (c - 1, r), (c - 1, r + 1), (c - 1, r + 2),
                        (c, r), (c + 1, r), (c, r + 1), (c + 1, r + 1),
                        (c, r - 1), (c + 1, r - 1), (c + 2, r - 1),
                        (c + 2, r), (c + 2, r + 1), (c + 2, r + 2),
                        (c + 1, r + 2), (c, r + 2)
                    };
            }
            
            return new List<(int c, int r)>()
            {
                (c, r)
            };
        }

        /// <summary>
        /// Out-of-range coordinates give null, so brush cells past an edge are skipped; a 4x4 click
        /// at row 0, column 0 paints only the 3x3 block inside the grid.
        /// </summary>
        private Border GetBorder(int r, int c)
        {
            if (c < colCount && c >= 0 && r < rowCount && r >= 0)
                return matrix[r][c];
            return null;
        }

        /// <summary>
        /// Replaces all entries of the first merged resource dictionary with a single "color"
        /// entry, so the XAML must supply at least one merged dictionary.
        /// </summary>
        public void ChangeColor(Color color)
        {
            var rd = Resources.MergedDictionaries[0];
            rd.Clear();
            rd.Add("color", color);
        }

        /// <summary>
        /// Encodes the grid row by row, eight columns per value: 28 rows times 11 groups gives 308
        /// values.
        /// </summary>
        private List<short> CalculateCoordinates()
        {
            List<short> screenOutInfo = new List<short>();
            for (int r = 0; r < rowCount; r++)
            {
                for (int c = 0; c < colCount; c += 8)
                {
                    screenOutInfo.Add(CalcBitValue(r, c));
                }
            }

            return screenOutInfo;
        }

        /// <summary>
        /// Weights cell j of the group by 2^(7-j), so the leftmost cell is the high bit: painted
        /// cells 0 and 7 give 128 + 1 = 129, and a full group gives 255. Only Tag is read, not the
        /// background.
        /// </summary>
        private short CalcBitValue(int r, int c)
        {
            var values = matrix[r].GetRange(c, 8);
            double value = 0;
            for (int j = 0; j < 8; j++)
            {
                var tagValue = (values[j].Tag != null) ? 1 : 0;
                value += (tagValue * Math.Pow(2, 7 - j));
            }

            return (short)value;
        }

        /// <summary>
        /// Paints all 2464 cells while the grid is hidden, then shows it again and refreshes the
        /// search command's availability.
        /// </summary>
        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            grid.Visibility = Visibility.Hidden;
            for (int r = 0; r < rowCount; r++)
            {
                for (int c = 0; c < colCount; c++)
                {
                    var b = matrix[r][c];
                    b.Background = colorBrush;
                    b.Tag = true;
                }
            }
            grid.Visibility = Visibility.Visible;
            this.SearchCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Every cell becomes transparent with a null Tag. The ImageUrl callback also runs this
        /// with null arguments, which it never reads.
        /// </summary>
        private void btnClearAll_Click(object sender, RoutedEventArgs e)
        {
            grid.Visibility = Visibility.Hidden;
            for (int r = 0; r < rowCount; r++)
            {
                for (int c = 0; c < colCount; c++)
                {
                    var b = matrix[r][c];
                    b.Background = transparenBrush;
                    b.Tag = null;
                }
            }
            grid.Visibility = Visibility.Visible;
            this.SearchCommand.RaiseCanExecuteChanged();
        }

        private void btnColorPick_Click(object sender, RoutedEventArgs e)
        {
            var rb = sender as RadioButton;
            ChangeColor((Color)rb.Tag);
        }

        /// <summary>
        /// Passes the encoded list to whatever command is set on searchBtn; with none set, nothing
        /// happens.
        /// </summary>
        private void ExecuteSearch()
        {
            var result = CalculateCoordinates();
            this.searchBtn.Command?.Execute(result);
        }
        
        private void btncloseSetting_Click(object sender, RoutedEventArgs e)
        {
            this.ShowSetting = false;
        }

        private void btnPixelSize_Click(object sender, RoutedEventArgs e)
        {
            // Tag "3" selects the 4x4 brush and "2" the 2x2 brush; any other value falls back to
            // 1x1.
            string size = ((RadioButton)sender).Tag.ToString();
            switch (size)
            {
                case "3": // 4x4
                    SelectedBrushSize = BrushSize_4x4;
                    break;
                case "2":
                    SelectedBrushSize = BrushSize_2x2;
                    break;
                default:
                    SelectedBrushSize = BrushSize_1x1;
                    break;
            }
        }

        /// <summary>
        /// Runs when the command's availability is queried and, as a side effect, unchecks the
        /// select-all and clear-all toggles. Painted cells are found by comparing each background
        /// to colorBrush by reference, stopping at the first match. Searching needs the control
        /// visible, a non-blank ImageUrl and at least one painted cell.
        /// </summary>
        private bool CanSearch()
        {
            this.selectAll.IsChecked = this.clearAll.IsChecked = false;
            bool isPainted = false;
            
            for (int r = 0; r < rowCount; r++)
            {
                for (int c = 0; c < colCount; c++)
                {
                    if (matrix[r][c].Background == colorBrush)
                    {
                        isPainted = true;
                        break;
                    }
                }

                if (isPainted)
                    break;
            }
            
            return Visibility == Visibility.Visible && !string.IsNullOrWhiteSpace(ImageUrl) && isPainted;
        }
    }
}
