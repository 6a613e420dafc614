/*
 * Dialog content for copying one channel's settings to others. LoadResources stores the candidate
 * channels and the starting copy choices, Load turns the candidates into unticked rows and Unload
 * empties them, and Reset restores the choices. OK builds an ApplyToRequestModel for the ticked
 * rows, subscribes to the bulk-operation notification of its new BulkId, and only then hands the
 * request to ApplyCommand, so a fast first report still runs onUpdate, once.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;

namespace Dravavik.Configuration.ViewModels.Resources
{
    /// <summary>
    /// Content of the copy-to-other-channels dialog: the other channels the tab hands in, to pick,
    /// the parts to copy, and the request handed to ApplyCommand; onUpdate runs once the server
    /// reports the bulk copy.
    /// </summary>
    public class ApplyAllSettingVm : LocaleVm
    {
        private readonly IConfigNotificationService _configNotificationService;
        private readonly ResourceModel _resourceModel;
        private readonly System.Action _onUpdate;
        private List<ResourceModel> _resources = new();
        private bool _initialCopyImage;
        private bool _initialCopyStreamAndRecording;
        private IDisposable _bulkSubscription;

        public DelegateCommand<ApplyToRequestModel> ApplyCommand { get; set; }

        /// <summary>Locale key of the select-all caption.</summary>
        public string CheckAllKey { get; set; }

        /// <summary>Shows the choice of parts to copy (image, stream and recording).</summary>
        public bool ShowCopyOptions { get; set; }

        private List<SelectableVm<ResourceModel>> _channels = new();
        public List<SelectableVm<ResourceModel>> Channels
        {
            get => _channels;
            set => SetProperty(ref _channels, value);
        }

        private bool _checkAll;
        public bool CheckAll
        {
            get => _checkAll;
            // Ticking or unticking select-all sets every current row to match; ticking rows one by
            // one does not change CheckAll.
            set => SetProperty(ref _checkAll, value, () => Channels.ForEach(c => c.IsSelected = value));
        }

        private bool _copyImage;
        public bool CopyImage
        {
            get => _copyImage;
            set => SetProperty(ref _copyImage, value);
        }

        private bool _copyStreamAndRecording;
        public bool CopyStreamAndRecording
        {
            get => _copyStreamAndRecording;
            set => SetProperty(ref _copyStreamAndRecording, value);
        }

        private DelegateCommand _okCommand;
        public DelegateCommand OkCommand => _okCommand ??= new DelegateCommand(ExecuteOkCommand);

        public ApplyAllSettingVm(IConfigNotificationService configNotificationService, ResourceModel resourceModel, System.Action onUpdate)
        {
            _configNotificationService = configNotificationService;
            _resourceModel = resourceModel;
            _onUpdate = onUpdate;
        }

        /// <summary>
        /// Takes the channels the tab offers (the source's own entry is left out) and the copy
        /// choices the dialog starts with.
        /// </summary>
        public void LoadResources(List<ResourceModel> resources, bool copyImage, bool copyStreamAndRecording = false)
        {
            // Null gives no candidates; with no source model nothing is left out. Example: [A,
            // source, B] becomes [A, B].
            _resources = resources?.Where(r => r.Id != _resourceModel?.Id).ToList() ?? new();
            _initialCopyImage = copyImage;
            _initialCopyStreamAndRecording = copyStreamAndRecording;
            Reset();
        }

        /// <summary>Lists the channels to pick, none picked.</summary>
        public void Load()
        {
            Channels = _resources.Select(r => new SelectableVm<ResourceModel>(r)).ToList();
        }

        public void Unload()
        {
            Channels = new();
        }

        public void Reset()
        {
            // The field is set directly so resetting does not run the setter's callback, which
            // would untick every row.
            _checkAll = false;
            RaisePropertyChanged(nameof(CheckAll));
            CopyImage = _initialCopyImage;
            CopyStreamAndRecording = _initialCopyStreamAndRecording;
        }

        private void ExecuteOkCommand()
        {
            var targets = Channels.Where(c => c.IsSelected).ToList();
            // No request is built while no channel is ticked.
            if (targets.Count == 0)
            {
                return;
            }
            // Without the copy options shown, CopyImage is sent as null and CopyStreamAndRecording
            // as true whatever the hidden boxes hold; with them shown both follow the boxes. Each
            // target gets its own new RequestId.
            var request = new ApplyToRequestModel
            {
                BulkId = Guid.NewGuid(),
                SourceId = _resourceModel.Id.ToString(),
                CopyImage = ShowCopyOptions ? CopyImage : null,
                CopyStreamAndRecording = !ShowCopyOptions || CopyStreamAndRecording,
                Targets = targets.Select(c => new Target { RequestId = Guid.NewGuid().ToString(), TargetId = c.Item.Id.ToString() }).ToList()
            };
            // A previous request's pending subscription is dropped, so only the latest bulk's
            // first report calls onUpdate; Take(1) ends the subscription after that report.
            _bulkSubscription?.Dispose();
            _bulkSubscription = _configNotificationService?.SubscribeBulkOperation(request.BulkId).Take(1).Subscribe(_ => _onUpdate?.Invoke());
            ApplyCommand?.Execute(request);
        }

        public override void Dispose()
        {
            _bulkSubscription?.Dispose();
            base.Dispose();
        }
    }
}
