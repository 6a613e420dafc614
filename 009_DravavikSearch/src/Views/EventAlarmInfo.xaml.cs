using System.Windows.Controls;

namespace Dravavik.Search.Views;

/// <summary>
/// Interaction logic for EventAlarmInfo.xaml
/// </summary>
public partial class EventAlarmInfo : UserControl {
   /// <summary>
   /// Holds no logic of its own beyond its XAML.
   /// </summary>
   public EventAlarmInfo() {
      InitializeComponent();
   }
}
