/*
 * Edits a channel's name and visibility against its ResourceModel. The model is the baseline for
 * change tracking and, after a successful save, is updated with the new values. InitSetting passes
 * the tab to the visitor and copies the model into the fields through Reset, and Save picks the
 * speaker or the channel update call by the resource type.
 */
using System;
using System.Threading.Tasks;
using Dravavik.Common.Models;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.ViewModels.Resources.AudioChannels.AudioChannelSetting
{
    /// <summary>
    /// The properties tab of an audio channel: its name (required) and visibility, saved through
    /// IAudioChannelService (the speaker route for an audio output).
    /// </summary>
    public class ChannelPropVm : SettingBaseVm
    {
        private readonly IAudioChannelService _audioChannelService;
        private string _name;
        private bool _visible;

        public ChannelPropVm(IAudioChannelService audioChannelService)
        {
            _audioChannelService = audioChannelService;
            Header = "Channel Properties";
            IconKey = ConfigIconKeys.ChannelProps;
            TrackErrors = true;
            // Each of the two properties counts as changed while IsChanged returns true.
            RegisterProp(nameof(Name), IsChanged);
            RegisterProp(nameof(Visible), IsChanged);
        }

        public string Name
        {
            get => _name;
            // A null, empty or whitespace-only name sets the error that blocks Save and, with
            // TrackErrors on, the save command.
            set => SetProperty(ref _name, value, () => SetError(string.IsNullOrWhiteSpace(_name)));
        }

        public bool Visible
        {
            get => _visible;
            set => SetProperty(ref _visible, value);
        }

        public override void InitSetting(ResourceModel resourceModel, object metaInfo)
        {
            base.InitSetting(resourceModel, metaInfo);
            // With no model the fields keep whatever they held.
            if (resourceModel == null) return;
            AvStrategyVisitor?.AcceptHost(this, resourceModel);
            Reset();
        }

        public override void Reset()
        {
            // The copy from the model must not mark the tab as edited.
            _suppressDirtyChanges = true;
            Name = _resourceModel?.Name;
            // With no model Name becomes null, which sets the name error.
            Visible = _resourceModel?.Visible ?? false;
            _suppressDirtyChanges = false;
            ResetChangeStatus();
        }

        private bool IsChanged()
        {
            // Without a model the tab never counts as changed.
            return _resourceModel != null && (Name != _resourceModel.Name || Visible != _resourceModel.Visible);
        }

        public override async Task<bool> Save(bool suppressSpinner)
        {
            // Returns false without calling the service when there is no model or the name is
            // blank.
            if (_resourceModel == null || HasError) return false;
            ShowGlobalSpinner = !suppressSpinner;
            try
            {
                // EncoderOrder and ShortcutNumber are sent back unchanged from the model.
                var param = new UpdateAudioPropParam
                {
                    Id = _resourceModel.Id,
                    EncoderOrder = _resourceModel.EncoderOrder,
                    Name = Name,
                    Visible = Visible,
                    ShortcutNumber = _resourceModel.ShortcutNumber
                };
                // Audio outputs go through the speaker update; every other type, audio sources
                // here, goes through the channel update.
                var result = _resourceModel.ResourceType == ResourceType.AudioOutput
                    ? await _audioChannelService.UpdateSpeakerChannelProperties(param)
                    : await _audioChannelService.UpdateChannelProperties(param);
                if (result)
                {
                    // Writing the saved values into the model moves the IsChanged baseline, so the
                    // tab is clean after ResetChangeStatus.
                    _resourceModel.Name = Name;
                    _resourceModel.Visible = Visible;
                    ResetChangeStatus();
                    // Audited only after a successful update.
                    await AuditUpdate($"Channel properties changed for {Name}");
                }
                return result;
            }
            finally
            {
                // The spinner is cleared even when a service call throws.
                ShowGlobalSpinner = false;
            }
        }
    }
}
