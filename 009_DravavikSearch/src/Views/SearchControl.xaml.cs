/*
 * Declares a user control with two bindable settings, a header text and a multi-selection flag,
 * whose defaults are null and false; all other behaviour comes from its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dravavik.Search.Views
{
    /// <summary>
    /// SearchControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SearchControl : UserControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header",
            typeof(string), typeof(SearchControl), new PropertyMetadata(null));

        /// <summary>
        /// Registered under the same name as its CLR property, so XAML and bindings can set it by
        /// that name.
        /// </summary>
        public static readonly DependencyProperty AllowMultiSelectionProperty = DependencyProperty.Register("AllowMultiSelection",
            typeof(bool), typeof(SearchControl), new PropertyMetadata(false));

        public string Header
        {
            get => (string)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public bool AllowMultiSelection
        {
            get => (bool)GetValue(AllowMultiSelectionProperty);
            set => SetValue(AllowMultiSelectionProperty, value);
        }

        public SearchControl()
        {
            InitializeComponent();
        }
    }
}
