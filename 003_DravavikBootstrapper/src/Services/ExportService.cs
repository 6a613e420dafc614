/*
 * Backs the export dialog and serves as its own content: the constructor builds a DialogVm that
 * shows this object and binds its OK and Cancel to ExportCommand and CancelCommand. Callers fill
 * Resources with AddResources and then await ShowExportDialog. OK runs ExecuteExport, which sends
 * the request built by BuildExport and closes with the server's verdict; Cancel closes with false.
 * CloseDialog hides the dialog, raises ExportActionEvent, completes the awaited task and resets
 * the resources, name and password, so the same instance is reused for the next export.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Export;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Bootstrapper.Services
{
    /// <summary>
    /// The export dialog that monitoring and search open for the resources the user picked: it is
    /// the dialog's content, lists the resources with their time ranges, and on OK asks the server
    /// to export them (ExportActionEvent tells whether the server took the request). The file then
    /// shows in the shell's export pop-up (DownloadResourceVm).
    /// </summary>
    public class ExportService : LocaleVm, IExportService
    {
        private readonly IExportApiService _exportApiService;
        private readonly IDialogService _dialogService;
        private readonly DialogVm _dialogVm;
        /// <summary>
        /// A new source is made on each ShowExportDialog; CloseDialog completes the current one,
        /// and TrySetResult makes a second close leave it as it was.
        /// </summary>
        private TaskCompletionSource<bool> _dialogClosed;
        private string _name;
        private string _password;
        private bool _includePlayer;
        private DelegateCommand _exportCommand;
        private DelegateCommand _cancelCommand;

        public ExportService(IExportApiService exportApiService, IDialogService dialogService)
        {
            _exportApiService = exportApiService;
            _dialogService = dialogService;
            // The commands come from the lazy properties, so the dialog holds the same instances
            // that AddResources and Name refresh.
            _dialogVm = new DialogVm
            {
                Margin = new Thickness(0, 100, 0, 0),
                Width = 700,
                Height = 500,
                ShowHeader = true,
                Header = "export",
                Content = this,
                OkCommand = ExportCommand,
                CancelCommand = CancelCommand
            };
            SubscribeLocaleChange();
        }

        public event Action<bool> ExportActionEvent;

        public ObservableCollection<ExportResourceVm> Resources { get; } = new ObservableCollection<ExportResourceVm>();

        public string Name
        {
            get => _name;
            // The OK command's enabled state depends on a non-blank name, so it is re-evaluated on
            // every change.
            set => SetProperty(ref _name, value, () => ExportCommand.RaiseCanExecuteChanged());
        }

        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        public bool IncludePlayer
        {
            get => _includePlayer;
            set => SetProperty(ref _includePlayer, value);
        }

        /// <summary>
        /// OK is enabled only with at least one resource and a non-blank name; after CloseDialog
        /// clears both, it stays disabled until AddResources runs again.
        /// </summary>
        public DelegateCommand ExportCommand => _exportCommand ??= new DelegateCommand(ExecuteExport, () => Resources.Any() && !string.IsNullOrWhiteSpace(Name));

        public DelegateCommand CancelCommand => _cancelCommand ??= new DelegateCommand(() => CloseDialog(false));

        public void AddResources(params ExportResourceVm[] vals)
        {
            foreach (var resource in vals ?? Array.Empty<ExportResourceVm>())
            {
                // A delete command the caller already set is kept. The one assigned here removes
                // the resource and refreshes OK, which disables it once the last resource is gone.
                resource.DeleteCommand ??= new DelegateCommand<ExportResourceVm>(v =>
                {
                    Resources.Remove(v);
                    ExportCommand.RaiseCanExecuteChanged();
                });
                Resources.Add(resource);
            }

            // The default name is set only when there is none, so a later AddResources before
            // closing keeps the name the user typed. The default is "Export_" plus the local time
            // as yyyy.MM.dd_HH.mm.ss.
            Name ??= $"Export_{DateTime.Now:yyyy.MM.dd_HH.mm.ss}";
            ExportCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Completes when the dialog closes by OK or Cancel.
        /// </summary>
        public Task ShowExportDialog()
        {
            // The source is created before the dialog opens, so a close while it is showing
            // completes this task.
            _dialogClosed = new TaskCompletionSource<bool>();
            _dialogService.ShowDialog(_dialogVm);
            return _dialogClosed.Task;
        }

        /// <summary>
        /// Start and end go as UTC; a resource without its mask shown is exported unmasked.
        /// </summary>
        public Export BuildExport() => new Export
        {
            Name = Name,
            ExportedFile = new ExportFile { IncludePlayer = IncludePlayer, Password = Password },
            Items = Resources.Where(v => v.ResourceModel != null).Select(v => new ExportContent
            {
                ResourceId = v.ResourceModel.Id,
                Start = v.StartTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"),
                End = v.EndTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"),
                RemoveMask = !v.MaskEnable
            }).ToArray()
        };

        private async void ExecuteExport()
        {
            var accepted = false;
            try
            {
                ShowProgressSpinner();
                var result = await _exportApiService.GetExportResult(BuildExport());
                // A null result or any non-zero code counts as refused.
                accepted = result != null && result.Code == 0;
            }
            catch (Exception)
            {
            }
            finally
            {
                HideProgressSpinner();
            }

            // Closing happens after the spinner is hidden; an exception leaves accepted false, so
            // the dialog still closes and reports failure.
            CloseDialog(accepted);
        }

        private void CloseDialog(bool exported)
        {
            _dialogService.HideDialog(_dialogVm);
            // Handlers run before the reset below, so they still see the resources and name that
            // were exported.
            ExportActionEvent?.Invoke(exported);
            _dialogClosed?.TrySetResult(exported);
            Resources.Clear();
            // Clearing the name lets the next AddResources set a fresh default.
            Name = null;
            Password = null;
        }

        public override void Dispose()
        {
            Resources.Clear();
            base.Dispose();
        }
    }
}
