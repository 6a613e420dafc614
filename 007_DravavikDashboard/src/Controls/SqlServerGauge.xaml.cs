/*
 * Code-behind that only builds its XAML-defined content through InitializeComponent in the
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.Chart;

namespace Dravavik.Dashboard.Controls;

public partial class SqlServerGauge
{
    public SqlServerGauge()
    {
        InitializeComponent();
    }
}
