/*
 * A bindable base for statistics widgets. It holds the graph data in GraphInfoList and exposes two
 * export commands, while Load, Clear, the HTML export and ExportExcel are meant to be overridden
 * by derived widgets.
 */
using Prism.Commands;
using Prism.Mvvm;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Dravavik.Dashboard.Models;

namespace Dravavik.Dashboard.ViewModels.Camera.Statistics
{
    public class WidgetVm : BindableBase 
    {
        private ObservableCollection<GraphInfo> _graphInfoList = new ObservableCollection<GraphInfo>();

        private ICommand _exportCommand;
        private ICommand _exportHTMLCommand;

        public ObservableCollection<GraphInfo> GraphInfoList
        {
            get => _graphInfoList;
            set
            {
                SetProperty(ref _graphInfoList, value);
            }
        }

        public virtual void Clear()
        {
            // Empties the list in place, so bindings to the same collection instance see the
            // change.
            GraphInfoList.Clear();
        }

        public virtual void Load()
        {
        }

        public ICommand ExportCommand => _exportCommand ?? (_exportCommand = new DelegateCommand<string>(ExecuteExportCommand));

        public ICommand ExportHTMLCommand => _exportHTMLCommand ?? (_exportHTMLCommand = new DelegateCommand<string>(ExecuteHTMLExportCommand));

        private void ExecuteExportCommand(string format)
        {
            // The comparison is exact and case-sensitive, so any format other than "XLS", "xls"
            // included, does nothing.
            if (format == "XLS")
            {
                ExportExcel();
            }
        }

        public virtual void ExecuteHTMLExportCommand(string format)
        {

        }

        protected virtual async void ExportExcel()
        {
        }
    }
}
