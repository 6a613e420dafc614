/*
 * User control whose only code-behind is the bindable AddLayoutCommand dependency property; the
 * XAML it initializes decides where that command is used.
 */
namespace Dravavik.Monitoring.Views;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

public partial class GridCatalogue : UserControl
{
    public static readonly DependencyProperty AddLayoutCommandProperty = DependencyProperty.Register(nameof(AddLayoutCommand), typeof(ICommand),
        typeof(GridCatalogue), new PropertyMetadata(null));

    public GridCatalogue()
    {
        InitializeComponent();
    }

    public ICommand AddLayoutCommand
    {
        get => (ICommand)GetValue(AddLayoutCommandProperty);
        set => SetValue(AddLayoutCommandProperty, value);
    }
}
