/*
 * Collects export resource view models, shows a dialog asynchronously and reports the outcome
 * through a bool event.
 */
using System;
using System.Threading.Tasks;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Common.UI.Contracts
{
    public interface IExportService
    {
        void AddResources(params ExportResourceVm[] vals);
        Task ShowExportDialog();
        event Action<bool> ExportActionEvent;
        void Dispose();
    }
}
