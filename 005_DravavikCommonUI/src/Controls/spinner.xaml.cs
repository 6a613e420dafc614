using System.Windows;
using System.Windows.Controls;

namespace Dravavik.Common.UI.Controls;
/// <summary>
/// Interaction logic for spinner.xaml
/// </summary>
public partial class Spinner : UserControl
{
    /// <summary>
    /// Has no behaviour of its own; only loads its markup.
    /// </summary>
    public Spinner()
    {
        InitializeComponent();
    }
}
