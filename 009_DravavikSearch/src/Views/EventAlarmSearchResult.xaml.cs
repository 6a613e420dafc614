using System.Windows.Controls;

namespace Dravavik.Search.Views;

/// <summary>
/// EventAlarmSearchResult.xaml 的互動邏輯
/// </summary>
public partial class EventAlarmSearchResult : UserControl {
   public EventAlarmSearchResult() {
      InitializeComponent();
   }

   /// <summary>
   /// Only the alarms grid raises this handler. It runs the next-page command when a vertical
   /// scroll reaches the bottom.
   /// </summary>
   private void DataGrid_ScrollChanged(object sender, ScrollChangedEventArgs e) {
      var scrollViewer = e.OriginalSource as ScrollViewer;
      if(e.VerticalChange != 0 && scrollViewer.ScrollableHeight - e.VerticalOffset == 0)
         NextPageBtn.Command?.Execute(null);
   }
}
