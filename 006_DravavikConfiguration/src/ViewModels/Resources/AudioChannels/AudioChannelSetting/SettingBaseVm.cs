using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.UI.Helpers.ResourceVmVisitor;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;

namespace Dravavik.Configuration.ViewModels.Resources.AudioChannels.AudioChannelSetting
{
    /// <summary>
    /// Base for one settings tab of an audio channel, which IConfigAvStrategyVisitor hosts: save and
    /// cancel of its unsaved changes, the recorder-offline state the visitor reports, the
    /// channel's resource model, and the copy-to-other-channels dialog.
    /// </summary>
    public abstract class SettingBaseVm : TabItemBaseVm
    {
        protected ResourceModel _resourceModel;
        protected IConfigAvStrategyVisitor AvStrategyVisitor;
        protected IAuditLogger _auditLogger;
        private bool _isSettingInitialised;
        private bool _isNvrDisconnected;
        private ICommand _cancelCommand;
        private DelegateCommand _saveCommand;
        private DialogVm _applyAllSettingDialogVm;
        private ApplyAllSettingVm _applyAllSettingVm;
        private bool _canApplyTo;

        protected SettingBaseVm()
        {
            _auditLogger = _loggerFactory?.GetAuditLogger(LoggerCategory.ConfigLogger);
            ShowFooter = true;
        }

        public bool IsSettingInitialised
        {
            get => _isSettingInitialised;
            set => SetProperty(ref _isSettingInitialised, value);
        }

        public bool IsNvrDisconnected
        {
            get => _isNvrDisconnected;
            set => SetProperty(ref _isNvrDisconnected, value);
        }

        public ICommand CancelCommand => _cancelCommand ??= new DelegateCommand(Reset, () => IsDirty)
            .ObservesProperty(() => IsDirty);

        public DelegateCommand SaveCommand => _saveCommand ??= new DelegateCommand(ExecuteSaveSettings, () => IsDirty && (!TrackErrors || !HasError))
            .ObservesProperty(() => IsDirty)
            .ObservesProperty(() => HasError);

        public bool CanApplyTo
        {
            get => _canApplyTo;
            set => SetProperty(ref _canApplyTo, value);
        }

        /// <summary>
        /// Opens the copy-to-other-channels dialog; null on a tab that copies nothing.
        /// </summary>
        public DelegateCommand ApplyAllCommand { get; private set; }

        /// <summary>
        /// Takes the channel; metaInfo is the list of the channels beside it.
        /// </summary>
        public virtual void InitSetting(ResourceModel resourceModel, object metaInfo)
        {
            IsSettingInitialised = false;
            _resourceModel = resourceModel;
        }

        public void AcceptVisitor(IConfigAvStrategyVisitor avStrategyVisitor)
        {
            AvStrategyVisitor = avStrategyVisitor;
        }

        /// <summary>
        /// The recorder counts as offline only for the Disconnected strategy.
        /// </summary>
        public virtual void Visit(StrategyModel strategyModel)
        {
            IsSettingInitialised = true;
            HideProgressSpinner();
            IsNvrDisconnected = strategyModel.StrategyType == StrategyType.Disconnected;
        }

        /// <summary>
        /// Offers to copy the channel's stream and recording settings to the other channels of the
        /// list (IAudioChannelService.UpdateAudiosCopySettings); onUpdate runs once the server reports
        /// the copy.
        /// </summary>
        protected void ConfigureApplyToDialog(IAudioChannelService audioChannelService, IConfigNotificationService configNotificationService,
            List<ResourceModel> channels, System.Action onUpdate)
        {
            _applyAllSettingDialogVm?.Dispose();
            _applyAllSettingVm?.Dispose();
            _applyAllSettingVm = new ApplyAllSettingVm(configNotificationService, _resourceModel, onUpdate)
            {
                ApplyCommand = new DelegateCommand<ApplyToRequestModel>(async request =>
                {
                    try
                    {
                        await audioChannelService.UpdateAudiosCopySettings(request);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }),
                CheckAllKey = "audio_channels"
            };
            _applyAllSettingVm.LoadResources(channels, false, true);
            _applyAllSettingDialogVm = new DialogVm
            {
                Margin = new Thickness(0, 150, 0, 0),
                Width = 500,
                Height = 550,
                ShowHeader = true,
                Header = "apply_to_audio_channels",
                CancelCommand = new DelegateCommand(() =>
                {
                    _applyAllSettingVm.Unload();
                    HideDialog(_applyAllSettingDialogVm);
                }),
                ShowActionButtons = false,
                Content = _applyAllSettingVm
            };
            ApplyAllCommand = new DelegateCommand(() =>
            {
                _applyAllSettingVm.Reset();
                _applyAllSettingVm.Load();
                ShowDialog(_applyAllSettingDialogVm);
            }).ObservesCanExecute(() => CanApplyTo);
            RaisePropertyChanged(nameof(ApplyAllCommand));
            // The list holds this channel too.
            CanApplyTo = channels.Count > 1;
        }

        public abstract Task<bool> Save(bool suppressSpinner);

        /// <summary>
        /// Audits a saved change of the channel.
        /// </summary>
        protected Task AuditUpdate(string details)
        {
            return _auditLogger?.Log("ConfigAudioChannel", "Modification", "Update", details) ?? Task.CompletedTask;
        }

        public virtual void Reset()
        {
        }

        private async void ExecuteSaveSettings()
        {
            try
            {
                await Save(false);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        public override void Dispose()
        {
            _applyAllSettingVm?.Dispose();
            _applyAllSettingDialogVm?.Dispose();
            AvStrategyVisitor?.Dispose();
            base.Dispose();
        }
    }
}
