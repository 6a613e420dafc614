/*
 * Keeps the export list for the shell pop-up and runs downloads, aborts and deletes against the
 * export API. Server notifications are throttled into Refresh, which reloads the whole list off
 * the UI thread and rebuilds Downloads through Dispatch. Abort and delete call the API and then
 * refresh. A download cancels any earlier one through the shared _downloadCts and reports progress
 * into DownloadProgress. Logout cancels the download and clears the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Export;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Bootstrapper.ViewModels
{
    /// <summary>
    /// The shell's export pop-up: the exports the server holds for this user, refreshed whenever
    /// the server reports an export as new, changed or deleted. Each can be downloaded into the
    /// snapshot folder (DownloadProgress follows it), aborted or deleted.
    /// </summary>
    public class DownloadResourceVm : ModuleVmBase
    {
        private readonly IExportApiService _exportApiService;
        private CancellationTokenSource _downloadCts;
        private double _downloadProgress;
        private DelegateCommand<DownloadResult> _downloadCommand;
        private DelegateCommand<DownloadResult> _abortCommand;
        private DelegateCommand<DownloadResult> _deleteCommand;

        public DownloadResourceVm(IExportApiService exportApiService)
        {
            _exportApiService = exportApiService;
            // Throttle waits for 500 ms without a new notification, so a burst of changes leads to
            // one Refresh after the last. It emits on a timer thread, which is why Refresh
            // dispatches.
            _exportApiService.DownloadResultNotification
                .Throttle(TimeSpan.FromMilliseconds(500))
                .Subscribe(async _ => await Refresh());
            Init();
        }

        public ObservableCollection<DownloadResult> Downloads { get; } = new ObservableCollection<DownloadResult>();

        public double DownloadProgress
        {
            get => _downloadProgress;
            set => SetProperty(ref _downloadProgress, value);
        }

        public DelegateCommand<DownloadResult> DownloadCommand => _downloadCommand ??= new DelegateCommand<DownloadResult>(ExecuteDownload);

        /// <summary>
        /// A null parameter passes a null id, and the list is reloaded either way.
        /// </summary>
        public DelegateCommand<DownloadResult> AbortCommand => _abortCommand ??= new DelegateCommand<DownloadResult>(async v =>
        {
            await _exportApiService.AbortDownloadResult(v?.Id);
            await Refresh();
        });

        public DelegateCommand<DownloadResult> DeleteCommand => _deleteCommand ??= new DelegateCommand<DownloadResult>(async v =>
        {
            await _exportApiService.DeleteDownloadResult(v?.Id);
            await Refresh();
        });

        public async Task Refresh()
        {
            try
            {
                // When logged out, nothing is fetched and the list ends up empty.
                var results = _authService.IsLoggedIn ? await _exportApiService.GetAllDownloadResult() : null;
                // The collection is bound to the view, so it is rebuilt on the UI thread.
                await Dispatch(() =>
                {
                    Downloads.Clear();
                    // Newest exports come first.
                    foreach (var result in (results ?? new()).OrderByDescending(v => v.ExportTime))
                    {
                        Downloads.Add(result);
                    }
                });
            }
            catch (Exception)
            {
            }
        }

        private async void ExecuteDownload(DownloadResult downloadResult)
        {
            if (downloadResult == null)
            {
                return;
            }

            // Only one download is tracked: starting another cancels the previous token.
            _downloadCts?.Cancel();
            _downloadCts = new CancellationTokenSource();
            try
            {
                DownloadProgress = 0;
                var progress = await _exportApiService.FileDownloadResult(downloadResult.Id, _downloadCts.Token);
                // Each progress value updates DownloadProgress; an error in the stream resets it
                // to 0.
                progress?.Subscribe(v => DownloadProgress = v, _ => DownloadProgress = 0);
            }
            catch (Exception)
            {
                DownloadProgress = 0;
            }
        }

        protected override void OnLogout()
        {
            _downloadCts?.Cancel();
            _downloadCts = null;
            DownloadProgress = 0;
            // The list is cleared on the UI thread; the returned task is not awaited.
            _ = Dispatch(Downloads.Clear);
        }

        /// <summary>
        /// Runs the action at once when there is no application dispatcher or the caller is already
        /// on its thread; otherwise it queues the action and returns the dispatcher's task.
        /// </summary>
        private static Task Dispatch(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
                return Task.CompletedTask;
            }

            return dispatcher.InvokeAsync(action).Task;
        }
    }
}
