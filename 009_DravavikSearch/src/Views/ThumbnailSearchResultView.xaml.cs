using System.Windows.Controls;
using Dravavik.Search.ViewModels;

namespace Dravavik.Search.Views;
/// <summary>
/// Interaction logic for ThumbnailSearchResultView.xaml
/// </summary>
public partial class ThumbnailSearchResultView : UserControl
{
    /// <summary>
    /// InitializeComponent is never called here, so the named elements in the XAML stay null.
    /// </summary>
    public ThumbnailSearchResultView()
    {
    }
}
