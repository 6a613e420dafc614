/*
 * Edits whether a channel records and how long its recordings are kept, against the
 * RecordingSetting fetched from IAudioChannelService. A stored retention of zero days is shown as
 * LimitRetention off, and LimitRetention off is saved as zero days. The licence's retention range,
 * pushed through the auth update stream, caps the duration. Reset reloads from the server rather
 * than reverting locally. Save rebuilds the setting from the loaded one and replaces only Enabled
 * and MaxRetention.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;

namespace Dravavik.Configuration.ViewModels.Resources.AudioChannels.AudioChannelSetting
{
    /// <summary>
    /// The recording tab of an audio channel: recording on or off and the retention in days (at most
    /// what the licence allows), loaded from and saved to the channel's recording settings through
    /// IAudioChannelService; the plans of the settings are sent back as they were loaded.
    /// </summary>
    public class RecordingSettingVm : SettingBaseVm
    {
        private readonly IAudioChannelService _audioChannelService;
        private readonly IConfigNotificationService _configNotificationService;
        private readonly IDisposable _licenseSubscription;
        private RecordingSetting _recordingSetting;
        private bool _recordingEnable;
        private bool _limitRetention;
        private int _retentionDuration;
        /// <summary>
        /// No cap until the licence reports one; int.MaxValue keeps Validate from failing on the
        /// cap before then.
        /// </summary>
        private int _retentionDurationMaxlimit = int.MaxValue;

        public RecordingSettingVm(IAudioChannelService audioChannelService, IConfigNotificationService configNotificationService)
        {
            _audioChannelService = audioChannelService;
            _configNotificationService = configNotificationService;
            Header = "Recording";
            IconKey = ConfigIconKeys.Recordings;
            TrackErrors = true;
            RegisterProp(nameof(RecordingEnable), IsChanged);
            RegisterProp(nameof(LimitRetention), IsChanged);
            RegisterProp(nameof(RetentionDuration), IsChanged);
            // Each auth update sets the cap again, which revalidates the duration; with no auth
            // service there is no subscription and the cap stays at int.MaxValue.
            _licenseSubscription = _authZService?.AuthUpdateStream.Subscribe(_ => RetentionDurationMaxlimit = _authZService.LicRecordingRetentionRange);
        }

        public bool RecordingEnable
        {
            get => _recordingEnable;
            set => SetProperty(ref _recordingEnable, value);
        }

        /// <summary>
        /// Turning the limit on with no duration starts it at 14 days.
        /// </summary>
        public bool LimitRetention
        {
            get => _limitRetention;
            set
            {
                // Only when the limit goes from off to on: the 14 is set while the limit is still
                // off, then the flag turns on and Validate sees 14, which passes as long as the
                // cap is at least 14.
                if (value && !_limitRetention && RetentionDuration == 0)
                {
                    RetentionDuration = 14;
                }

                SetProperty(ref _limitRetention, value, Validate);
            }
        }

        public int RetentionDuration
        {
            get => _retentionDuration;
            set => SetProperty(ref _retentionDuration, value, Validate);
        }

        public int RetentionDurationMaxlimit
        {
            get => _retentionDurationMaxlimit;
            set => SetProperty(ref _retentionDurationMaxlimit, value, Validate);
        }

        /// <summary>
        /// A limited retention must be at least a day and no more than the licence allows.
        /// </summary>
        private void Validate()
        {
            // E.g. limit on, 30 days and a licence cap of 14 gives an error; with the limit off
            // any duration passes.
            SetError(LimitRetention && (RetentionDuration < 1 || RetentionDuration > RetentionDurationMaxlimit));
        }

        private bool IsChanged()
        {
            // The server's retention counts as limited when its duration is not zero; the duration
            // is compared only while the limit is on, so a duration edited with the limit off is
            // no change.
            return _recordingSetting != null && (RecordingEnable != _recordingSetting.Enabled
                || LimitRetention != (_recordingSetting.MaxRetention.GetDuration() != 0)
                || (LimitRetention && RetentionDuration != _recordingSetting.MaxRetention.GetDuration()));
        }

        public override async void InitSetting(ResourceModel resourceModel, object metaInfo)
        {
            try
            {
                base.InitSetting(resourceModel, metaInfo);
                if (resourceModel == null) return;
                AvStrategyVisitor?.AcceptHost(this, resourceModel);
                await LoadServerSetting();
                // The copy dialog is set up only when the sibling list is passed, and only after
                // the setting has loaded.
                if (metaInfo is List<ResourceModel> channels)
                {
                    ConfigureApplyToDialog(_audioChannelService, _configNotificationService, channels, Reset);
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private async Task LoadServerSetting()
        {
            ShowProgressSpinner();
            // A null result leaves the fields at their defaults and makes Save return false.
            _recordingSetting = await _audioChannelService.GetRecordingSettings(_resourceModel.Id.ToString());
            LoadModel();
            HideProgressSpinner();
        }

        private void LoadModel()
        {
            _suppressDirtyChanges = true;
            RecordingEnable = _recordingSetting?.Enabled ?? false;
            // Cleared on the field, not through the setter, so the RetentionDuration set below is
            // validated with the limit off and cannot raise an error from the old flag.
            _limitRetention = false;
            RetentionDuration = _recordingSetting?.MaxRetention.GetDuration() ?? 0;
            // A non-zero loaded duration means a limit; because the duration is already set, the
            // 14-day start never applies while loading.
            LimitRetention = RetentionDuration != 0;
            _suppressDirtyChanges = false;
            ResetChangeStatus();
        }

        public override async void Reset()
        {
            try
            {
                if (_resourceModel != null)
                {
                    await LoadServerSetting();
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        public override async Task<bool> Save(bool suppressSpinner)
        {
            // Refuses when nothing was loaded, because the rebuilt setting copies the loaded one's
            // other fields.
            if (_resourceModel == null || _recordingSetting == null || HasError) return false;
            ShowGlobalSpinner = !suppressSpinner;
            try
            {
                // E.g. the limit on with 30 days sends TimeSpan.FromDays(30) as XML duration text;
                // the limit off sends zero days.
                var recordingSetting = new RecordingSetting
                {
                    Enabled = RecordingEnable,
                    IsTwentyFourSeven = _recordingSetting.IsTwentyFourSeven,
                    MaxRetention = TimeSpan.FromDays(LimitRetention ? RetentionDuration : 0).ToXmlString(),
                    Plans = _recordingSetting.Plans,
                    PtzPreset = _recordingSetting.PtzPreset,
                    RestTimeSettings = _recordingSetting.RestTimeSettings,
                    SourceId = _resourceModel.Id.ToString()
                };
                var result = await _audioChannelService.UpdateRecordingSetting(recordingSetting, _resourceModel.Id);
                if (result)
                {
                    // The setting that was sent becomes the baseline for IsChanged.
                    _recordingSetting = recordingSetting;
                    ResetChangeStatus();
                    await AuditUpdate($"Recording settings changed for {_resourceModel.Name}");
                }
                return result;
            }
            finally
            {
                ShowGlobalSpinner = false;
            }
        }

        public override void Dispose()
        {
            // Ends the licence subscription before the base dispose.
            _licenseSubscription?.Dispose();
            base.Dispose();
        }
    }
}
