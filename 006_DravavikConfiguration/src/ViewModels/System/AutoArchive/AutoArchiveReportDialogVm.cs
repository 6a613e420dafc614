/*
 * Shows the archive job reports for one archive task in a dialog and keeps them current from a
 * live status stream. Load records the task, builds the report rows through LoadArchiveReports,
 * and subscribes to the service's job status stream. That subscription is filtered to this task
 * and observed on the UI dispatcher. A status for a job that has no row yet triggers a reload, and
 * the matching row is then updated in place. Every row shares the dialog's ActionCommand, which
 * asks the service to run that row's action for its job. Cleanup and Dispose end the subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Common;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.ViewModels.SystemSettings.AutoArchive
{
    public class AutoArchiveReportDialogVm : ChangeNotifier
    {
        #region Private Data
        private readonly IAutoArchiveService _autoArchiveService;
        private readonly IResourceNotificationService _resourceNotificationService;
        private IDisposable _disposable;

        #endregion

        #region Public Properties
        private ObservableCollection<AutoArchiveReportVm> _autoArchiveReports;

        public ObservableCollection<AutoArchiveReportVm> AutoArchiveReports
        {
            get => _autoArchiveReports;
            set => SetProperty(ref _autoArchiveReports, value);
        }
        #endregion

        #region Initialization
        public AutoArchiveReportDialogVm(IAutoArchiveService autoArchiveService, IResourceNotificationService resourceNotificationService)
        {
            _autoArchiveService = autoArchiveService;
            _resourceNotificationService = resourceNotificationService;
        }

        public void Load(ArchiveModel model, List<SelectableVm<ResourceModel>> resourceList)
        {
            // A model without an id falls back to Guid.Empty, so the stream filter then matches
            // only events carrying an empty task id.
            Id = model.Id ?? default;
            ArchiveModel = model;
            Name = ArchiveModel.Name;
            LoadArchiveReports(resourceList);
            // Ends any subscription from an earlier Load, so reloading the dialog does not leave
            // two handlers updating the same rows.
            _disposable?.Dispose();
            // Events whose Data or ArchiveTaskId is null fail the pattern match and are dropped
            // before reaching the dispatcher.
            _disposable = _autoArchiveService.ArchiveJobStatusStream
                .Where(x => x?.Data?.ArchiveTaskId is Guid a && a == Id)
                .ObserveOn(Application.Current?.Dispatcher)
                .Subscribe(async v =>
                {
                    var jobInfo = v;
                    var item = AutoArchiveReports?.FirstOrDefault(a => a.ArchiveJobId == jobInfo?.Data.JobId);
                    // An unknown job id means the job appeared after the last fetch, so the list
                    // is fetched again and searched a second time.
                    if (item is null)
                    {
                        await LoadArchiveReports(resourceList);
                        item = AutoArchiveReports?.FirstOrDefault(a => a.ArchiveJobId == jobInfo?.Data.JobId);
                    }
                    if (item is not null)
                    {
                        item.UpdateJobInfo(jobInfo?.Data.Status, jobInfo?.Data.ArchiveJobExtraData?.Comments);
                    }
                });
        }

        #endregion

        #region Public Properties
        public ArchiveModel ArchiveModel { get; set; }

        public Guid Id { get; set; }

        private string _name;

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }
        #endregion

        #region Commands 

        public void Cleanup()
        {
            _disposable?.Dispose();
            ClearRegistries();
            ResetChangeStatus();
        }

        public override void Dispose()
        {
            _disposable?.Dispose();
            base.Dispose();
        }
        #endregion

        #region Action Commands
        private ICommand _actionCommand;
        /// <summary>
        /// Created once and handed to every row in LoadArchiveReports, so each row binds the same
        /// command with itself as the parameter.
        /// </summary>
        public ICommand ActionCommand => _actionCommand ??= new DelegateCommand<AutoArchiveReportVm>(ExecuteActionCommand);
        private async void ExecuteActionCommand(AutoArchiveReportVm vm)
        {
            await _autoArchiveService.RunArchiveJob(vm.ArchiveJobId, vm.ActionType);
        }
        #endregion
        #region Methods
        public async Task LoadArchiveReports(List<SelectableVm<ResourceModel>> ResModels)
        {
            // The current rows are cleared before the fetch; if the service returns nothing, the
            // collection stays empty rather than being replaced.
            AutoArchiveReports?.Clear();
            var result = await _autoArchiveService.ArchiveReportData(Id);
            if (result is not null && result.Any())
            {
                var items = result.Select(s =>
                {
                    var vm = new AutoArchiveReportVm();
                    vm.LoadModel(s, ResModels);
                    vm.ActionCommand = ActionCommand;
                    return vm;
                }).OrderByDescending(v => v.JobStartTime).ToList();
                // A new collection is assigned instead of refilling the old one, so SetProperty
                // raises a change notification for the bound list.
                AutoArchiveReports = new ObservableCollection<AutoArchiveReportVm>(items);
            }
        }
        #endregion
    }
}
