/*
 * Loads a video channel's properties from IVideoChannelService into editable fields and snapshots
 * them as the baseline for change tracking. On Save it writes the fields back into the same model
 * object and sends that object. The linked audio entries are an ordered collection, and each
 * entry's position becomes its Order on save. AudioChannels is recomputed from the resource
 * service each time it is raised, so sources that are already linked drop out of the pick list.
 * Reset reloads from the service instead of undoing edits locally, and a successful save makes the
 * current values the new baseline.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting
{
    /// <summary>
    /// The channel's properties tab: name, description, whether operators see the channel, and the
    /// audio channels linked to it (in order), read and written through the video channel's
    /// properties of IVideoChannelService. A blank name is an error.
    /// </summary>
    public class ChannelPropVm : SettingBaseVm
    {
        private readonly IVideoChannelService _videoChannelService;
        private readonly IResourceService _resourceService;
        private VideoResourceModel _model;
        private string _name;
        private string _description;
        private bool _visible;

        public ChannelPropVm(IVideoChannelService videoChannelService, IResourceService resourceService)
        {
            Header = "Properties";
            IconKey = ConfigIconKeys.ChannelProps;
            _videoChannelService = videoChannelService;
            _resourceService = resourceService;
            TrackErrors = true;
            ShowFooter = true;
        }

        public string Name
        {
            get => _name;
            // The error is re-evaluated on every change of Name, so a name of "" or "   " puts the
            // tab in error and any visible character clears it.
            set => SetProperty(ref _name, value, () => SetError(string.IsNullOrWhiteSpace(_name)));
        }

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        public bool Visible
        {
            get => _visible;
            set => SetProperty(ref _visible, value);
        }

        public ObservableCollection<LinkAudioList> LinkedAudios { get; } = [];

        /// <summary>
        /// The audio channels that can still be linked.
        /// </summary>
        public List<ResourceModel> AudioChannels => _resourceService.ResourceStreamModels?
            .Where(v => v.ResourceType == ResourceType.AudioSource && LinkedAudios.All(l => l.Id != v.Id.ToString()))
            .ToList() ?? [];

        public DelegateCommand<ResourceModel> AddLinkAudioCommand => field ??= new DelegateCommand<ResourceModel>(v =>
        {
            // A null pick is ignored. After adding, AudioChannels is raised so the chosen source
            // no longer appears among those that can still be linked.
            if (v != null)
            {
                LinkedAudios.Add(new LinkAudioList { Id = v.Id.ToString(), Name = v.Name, DeleteLinkAudioCommand = DeleteLinkAudioCommand });
                RaisePropertyChanged(nameof(AudioChannels));
            }
        });

        public DelegateCommand<LinkAudioList> DeleteLinkAudioCommand => field ??= new DelegateCommand<LinkAudioList>(v =>
        {
            // Raising AudioChannels after the removal puts the removed source back into the pick
            // list.
            LinkedAudios.Remove(v);
            RaisePropertyChanged(nameof(AudioChannels));
        });

        public override async void InitSetting(ResourceModel resourceModel, object metaInfo)
        {
            try
            {
                base.InitSetting(resourceModel, metaInfo);
                InitApplyAllCommand(false);
                // Without a resource nothing is loaded, so _model stays null and Save returns
                // false.
                if (resourceModel is null)
                    return;

                AvStrategyVisitor.AcceptHost(this, resourceModel);
                ShowProgressSpinner();
                await LoadModel();
            }
            catch (Exception)
            {
                //ignored
            }
        }

        private async Task LoadModel()
        {
            _model = await _videoChannelService.GetVideoChannelProperties(_resourceModel.Id);
            // When the service returns no model, the fields keep whatever they held and no
            // tracking is set up.
            if (_model is null)
                return;

            ClearRegistries();
            // This call passes true before the fields and the list are refilled, and RegisterProp
            // registers the collection again without it afterwards. Tracking therefore starts from
            // the loaded entries rather than from the refill itself.
            RegisterCollection(LinkedAudios, true);
            Name = _model.Name;
            Description = _model.Description;
            Visible = _model.Visible;
            LinkedAudios.Clear();
            // Links are shown in their stored Order, and a null link array gives an empty list.
            foreach (var linked in _model.LinkedAudioResources?.OrderBy(v => v.Order) ?? Enumerable.Empty<LinkedResource>())
            {
                // The display name comes from the matching resource stream; when no stream
                // matches, the raw id is shown instead.
                LinkedAudios.Add(new LinkAudioList
                {
                    Id = linked.ResourceId,
                    Name = _resourceService.ResourceStreamModels?.FirstOrDefault(v => v.Id.ToString() == linked.ResourceId)?.Name ?? linked.ResourceId,
                    DeleteLinkAudioCommand = DeleteLinkAudioCommand
                });
            }
            RaisePropertyChanged(nameof(AudioChannels));
            RegisterProp();
            SetDirty(false);
        }

        private void RegisterProp()
        {
            // Each value is captured once here, and each registered check is true while the live
            // property differs from its capture. For example, a name loaded as "Gate" and edited
            // to "Gate 2" counts as changed, and editing it back to "Gate" does not.
            var name = Name;
            RegisterProp(nameof(Name), () => Name != name);
            var description = Description;
            RegisterProp(nameof(Description), () => Description != description);
            var visible = Visible;
            RegisterProp(nameof(Visible), () => Visible != visible);
            RegisterCollection(LinkedAudios);
        }

        public override async Task<bool> Save(bool suppressSpinner)
        {
            if (_model is null)
                return false;

            ShowGlobalSpinner = !suppressSpinner;
            _model.Name = Name;
            _model.Description = Description;
            _model.Visible = Visible;
            // Order is the entry's position in LinkedAudios, so entries [A, B] are saved as A with
            // Order 0 and B with Order 1. LoadModel sorts on these values when it reads them back.
            _model.LinkedAudioResources = LinkedAudios.Select((v, i) => new LinkedResource { Order = i, ResourceId = v.Id }).ToArray();

            var result = await _videoChannelService.UpdateVideoChannelProperties(_model);
            // Only a successful update makes the current state the new baseline and writes an
            // audit entry.
            if (result)
            {
                ResetChangeStatus();
                await _auditLogger.Log("ConfigVideoChannel", "Modification", "Update", $"Properties changed for {_resourceModel?.Name}");
            }
            // The global spinner is hidden once the update returns, whether or not it succeeded.
            ShowGlobalSpinner = false;
            return result;
        }

        public override void ResetChangeStatus()
        {
            base.ResetChangeStatus();
            // Re-registers with the values now held, so after a save later edits are compared to
            // these.
            RegisterCollection(LinkedAudios, true);
            RegisterProp();
            SetDirty(false);
        }

        public override async void Reset()
        {
            try
            {
                // Discards edits by reading the properties again from the service.
                await LoadModel();
            }
            catch (Exception)
            {
                //ignored
            }
        }
    }
}
