/*
 * Event and alarm search tab, with the same parent-window lifecycle as the audit log view. Once
 * load finds the hosting window, the view waits for Closing. It then unhooks, disposes the FvGrid
 * control and disposes a disposable DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using Dravavik.Common.Contracts;
using Dravavik.Common;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Search.Views;

public partial class EventAlarmSearch : UserControl, IModuleView, IInjectableView {
   private Window _parent = null;
   public int ViewOrder { get; set; } = 3;

   public EventAlarmSearch() {
      InitializeComponent();
      Name = SearchTypes.EventAlarm;
      Loaded += EventAlarmSearch_Loaded;
   }

   private void EventAlarmSearch_Loaded(object sender, RoutedEventArgs e) {
      if(_parent == null) {
         _parent = this.FindParent<Window>();
      }
      if(_parent != null) {
         Loaded -= EventAlarmSearch_Loaded;
         _parent.Closing += Parent_Closing;
      }
   }

   void Parent_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
      _parent.Closing -= Parent_Closing;
      _parent = null;
      // The grid is disposed before the view model.
      FvGrid.Dispose();
      (DataContext as IDisposable)?.Dispose();
   }

   public bool IsStartup { get; set; }
   public Guid UniqueId { get; }
}
