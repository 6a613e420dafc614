using System.Windows.Controls;
using Dravavik.Search.ViewModels;

namespace Dravavik.Search.Views;
/// <summary>
/// Interaction logic for ThumbnailSearchResultView.xaml
/// </summary>
public partial class ThumbnailSearchResultView : UserControl
{
    /// <summary>
    /// InitializeComponent loads the XAML content and wires up its named elements.
    /// </summary>
    public ThumbnailSearchResultView()
    {
        InitializeComponent();
    }
}
