/*
 * Code-behind whose constructor only loads the XAML-defined gauge markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.Chart;

namespace Dravavik.Dashboard.Controls;

public partial class SqlServerCpuGauge
{
    public SqlServerCpuGauge()
    {
        InitializeComponent();
    }
}
