/*
 * Audit log tab code-behind. It ties the view model's lifetime to the hosting window and pages in
 * more rows at the bottom of the grid. Loaded keeps retrying until a parent window is found, then
 * subscribes to that window's Closing. On Closing it unhooks and disposes a disposable
 * DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using Dravavik.Common.Contracts;
using Dravavik.Common;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Search.Views {
   /// <summary>
   /// AuditLogs.xaml 的交互逻辑
   /// </summary>
   public partial class AuditLogs : UserControl, IModuleView, IInjectableView {
      private Window _parent = null;
      public int ViewOrder { get; set; } = 4;

      public AuditLogs() {
         InitializeComponent();
         Name = SearchTypes.AuditLog;
         Loaded += AuditLogs_Loaded;
      }

      private void AuditLogs_Loaded(object sender, RoutedEventArgs e) {
         // Loaded can fire before the control sits under a window; the handler stays attached
         // until a parent turns up.
         if(_parent == null) {
            _parent = this.FindParent<Window>();
         }
         if(_parent != null) {
            Loaded -= AuditLogs_Loaded;
            _parent.Closing += Parent_Closing;
         }
      }

      void Parent_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
         _parent.Closing -= Parent_Closing;
         _parent = null;
         (DataContext as IDisposable)?.Dispose();
      }

      private void DataGrid_ScrollChanged(object sender, ScrollChangedEventArgs e) {
         var scrollViewer = e.OriginalSource as ScrollViewer;
         // Only a real vertical move that ends at the bottom triggers paging: with
         // ScrollableHeight 500 and VerticalOffset 500 the difference is 0, so the next-page
         // command runs.
         if(e.VerticalChange != 0 && scrollViewer.ScrollableHeight - e.VerticalOffset == 0)
            NextPageBtn.Command?.Execute(null);
      }

      public bool IsStartup { get; set; }
      public Guid UniqueId { get; }
   }
}
