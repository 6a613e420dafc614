// Stand-in for Telerik's grid view namespace (package not served here): 006's NumericIdConfigVm imports
// Telerik.Windows.Controls.GridView and names none of its types; the namespace holds the grid control, a plain
// WPF DataGrid.
using System.Windows.Controls;

namespace Telerik.Windows.Controls.GridView
{
    public class RadGridView : DataGrid
    {
    }
}
