// Stand-in for Telerik's radial gauge (package not served here), written from 007's SqlServerGauge,
// SqlServerCpuGauge and ServerRamGaugeControl xaml: <telerik:RadRadialGauge> holding a <telerik:RadialScale> whose
// Indicators hold a <telerik:Marker>. A gauge is a renderer: these are plain WPF controls that hold their parts
// and draw nothing of their own.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.Chart")]

namespace Telerik.Windows.Controls
{
    /// <summary>Holds its scales as items.</summary>
    public class RadRadialGauge : ItemsControl
    {
    }
}

namespace Telerik.Windows.Controls.Chart
{
    /// <summary>Holds its indicators as items.</summary>
    public class RadialScale : ItemsControl
    {
        public ItemCollection Indicators => Items;
    }

    public class Marker : Control
    {
    }
}
