using System.Windows.Controls;
using Dravavik.Search.ViewModels;

namespace Dravavik.Search.Views;

/// <summary>
/// EventAlarmSearchResult.xaml 的互動邏輯
/// </summary>
public partial class EventAlarmSearchResult : UserControl {
   public EventAlarmSearchResult() {
      InitializeComponent();
   }

   /// <summary>
   /// A picked event row goes to the view model's selection command, which plays the types it accepts.
   /// </summary>
   private void EventsResultDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      var command = (DataContext as EventAlarmSearchResultVm)?.SelectionChangedCommand;
      var row = eventsResultDataGrid.SelectedItem;
      if(command?.CanExecute(row) == true)
         command.Execute(row);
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
