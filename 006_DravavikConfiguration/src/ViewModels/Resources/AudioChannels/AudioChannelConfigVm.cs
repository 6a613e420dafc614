/*
 * Runs the audio channel configuration section: the resource tree lists audio sources and audio
 * outputs, and choosing one rebuilds three settings tabs for it. Tree selections pass through
 * ExecuteSelectedItemCommand. While the section is hidden it only remembers the channel id in
 * _channelIdToLoad. It ignores a reselection of the channel already shown, and it asks whether to
 * save or discard pending edits before switching. Handle brings back the given or remembered
 * channel when the section is shown. Save and Reset go to the dirty tabs, and Unload, OnLogout and
 * Dispose tear the tabs down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.ViewModels.Resources.AudioChannels.AudioChannelSetting;
using Dravavik.Configuration.ViewModels.Resources.Common;

namespace Dravavik.Configuration.ViewModels.Resources.AudioChannels
{
    /// <summary>
    /// The audio channels section: the audio channels (inputs and outputs) in the resource tree, and
    /// the selected one's settings tabs (properties, streams, recording), which load from and save to
    /// IAudioChannelService. Leaving a channel with unsaved changes asks first.
    /// </summary>
    internal class AudioChannelConfigVm : ConfigSectionBaseVm
    {
        /// <summary>
        /// Names the tabs are resolved by, in display order; LoadTabs builds them in this order, so
        /// a kept tab index points at the same kind of tab after a channel switch.
        /// </summary>
        private static readonly string[] TabNames = [nameof(ChannelPropVm), nameof(StreamSettingVm), nameof(RecordingSettingVm)];
        private readonly IAudioChannelService _audioChannelService;
        /// <summary>
        /// The channel whose tabs are shown; null after Unload or logout, so the next selection of
        /// any channel loads afresh.
        /// </summary>
        private ResourceTreeItem _prevSelectedItem;
        private List<SettingBaseVm> _tabs = new();
        private SettingBaseVm _selectedTab;
        private string _name;
        /// <summary>
        /// The channel chosen while the section was hidden, or shown before Unload; Handle falls
        /// back to it when metaInfo holds no id and no channel is shown.
        /// </summary>
        private Guid _channelIdToLoad;

        public AudioChannelConfigVm(ResourceTreeVm resourceTreeVm, IAudioChannelService audioChannelService)
        {
            DisplayName = "Audio Channels";
            IconKey = ConfigIconKeys.ConfigAudioChannels;
            SectionCategory = SectionCategory.Resources;
            Order = 3;
            TrackErrors = true;
            _audioChannelService = audioChannelService;
            ResourceTreeVm = resourceTreeVm;
            // Assigned before LoadResources, so selections the tree makes while loading already
            // reach ExecuteSelectedItemCommand.
            ResourceTreeVm.SelectedItemCommand = new DelegateCommand<ResourceTreeItem>(ExecuteSelectedItemCommand);
            ResourceTreeVm.LoadResources([ResourceType.AudioSource, ResourceType.AudioOutput]);
        }

        public ResourceTreeVm ResourceTreeVm { get; }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public List<SettingBaseVm> Tabs
        {
            get => _tabs;
            private set => SetProperty(ref _tabs, value);
        }

        public SettingBaseVm SelectedTab
        {
            get => _selectedTab;
            set => SetProperty(ref _selectedTab, value);
        }

        public override bool CanHandle(object context)
        {
            return context is ConfigTypeEnum.AudioSource;
        }

        public override async Task Handle(object metaInfo)
        {
            if (IsSelected)
            {
                // Picks the id in this order: a Guid passed as metaInfo, then the shown channel,
                // then the remembered one; e.g. after Unload, _prevSelectedItem is null and
                // _channelIdToLoad reopens the last channel.
                var item = ResourceTreeVm.GetResourceTreeItem(metaInfo as Guid? ?? _prevSelectedItem?.Id ?? _channelIdToLoad);
                // An item that is already selected is loaded by calling the handler directly; any
                // other item becomes the only selection in the tree.
                if (item?.IsSelected == true)
                {
                    ExecuteSelectedItemCommand(item);
                }
                else if (item != null)
                {
                    ResourceTreeVm.ClearSelection();
                    item.IsSelected = true;
                }
                ResourceTreeVm.IsExpanded = true;
            }

            // The navigation is audited whether or not the section is shown.
            await _auditLogger.Log("ConfigAudioChannel", "Navigation", "Click", $"Clicked to: {DisplayName}");
        }

        /// <summary>
        /// Runs on every selection change; acts when another channel becomes selected while the
        /// section is shown.
        /// </summary>
        private async void ExecuteSelectedItemCommand(ResourceTreeItem selectedItem)
        {
            try
            {
                // Deselections arrive here too and are ignored.
                if (selectedItem?.IsSelected != true) return;
                if (!IsSelected)
                {
                    // The tree selects a channel as it is built; its tabs load when the section is shown.
                    _channelIdToLoad = selectedItem.Id;
                    return;
                }

                if (selectedItem.Id == _prevSelectedItem?.Id)
                {
                    // The same channel again (the tree was rebuilt): its tabs stay.
                    _prevSelectedItem = selectedItem;
                    return;
                }

                if (IsDirty)
                {
                    // true saves, false discards, null stays on the channel shown.
                    _tcs = new TaskCompletionSource<bool?>();
                    // The await holds the switch until _tcs is completed with the user's answer;
                    // _tcs is cleared afterwards so the next dialog starts with a new one.
                    ShowDialog(SaveDialogVm);
                    var result = await _tcs.Task;
                    HideDialog(SaveDialogVm);
                    _tcs = null;
                    if (result == null)
                    {
                        // Puts the tree selection back on the shown channel; if these changes come
                        // back through this handler, they stop at the early returns above, the
                        // deselection at the IsSelected check and the reselection at the same-id
                        // check.
                        selectedItem.IsSelected = false;
                        if (_prevSelectedItem != null) _prevSelectedItem.IsSelected = true;
                        return;
                    }

                    // On false nothing is saved; the edits are dropped when the tabs are unloaded
                    // below.
                    if (result.Value) await Save(true);
                }

                // Keeps the tab position across channels, e.g. the recording tab stays at index 2;
                // IndexOf gives -1 with no tab selected, which Math.Max turns into 0.
                var tabIndex = Math.Max(Tabs.IndexOf(SelectedTab), 0);
                UnloadTabs();
                _prevSelectedItem = selectedItem;
                Name = selectedItem.Name;
                NavigatePath = selectedItem.Parent?.Name;
                // The channels under the same parent go to the tabs as metaInfo, for their
                // copy-to-channels dialog.
                await LoadTabs(selectedItem.ResourceModel, selectedItem.Parent?.Items.Select(v => v.ResourceModel).ToList(), tabIndex);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Fills the service's stream cache for the channel, then builds its tabs (registered by
        /// name), each with its own recorder visitor.
        /// </summary>
        private async Task LoadTabs(ResourceModel resourceModel, List<ResourceModel> channels, int tabIndex)
        {
            // Must finish before the tabs start, because the streams tab reads the channel's
            // streams from this cache.
            await _audioChannelService.LoadSettingResources(resourceModel.Id);
            var tabs = TabNames.Select(v => Resolve<SettingBaseVm>(v)).ToList();
            foreach (var tab in tabs)
            {
                // A new visitor per tab, because each tab disposes its own visitor when it is
                // disposed.
                tab.AcceptVisitor(Resolve<IConfigAvStrategyVisitor>(nameof(NvrAudioStrategyVisitor)));
                tab.InitSetting(resourceModel, channels);
                // UnloadTabs undoes this registration, with the second argument true, before it
                // disposes the tab.
                RegisterObject(tab);
            }

            Tabs = tabs;
            // Clamps the kept index to the last tab.
            SelectedTab = tabs[Math.Min(tabIndex, tabs.Count - 1)];
            // Building the tabs is not an edit, so the section starts out clean.
            ResetChangeStatus();
        }

        private void UnloadTabs()
        {
            Tabs.ForEach(v =>
            {
                RegisterObject(v, true);
                v.Dispose();
            });
            Tabs = new();
            SelectedTab = null;
            ResetChangeStatus();
        }

        public override async Task Save(bool suppressSpinner)
        {
            ShowGlobalSpinner = !suppressSpinner;
            var saved = true;
            foreach (var tab in Tabs.Where(v => v.IsDirty))
            {
                // Keeps going after a failure so that each dirty tab is tried; one false leaves
                // the section unsaved.
                saved &= await tab.Save(true);
            }
            ShowGlobalSpinner = false;
            if (saved)
            {
                ResetChangeStatus();
            }
        }

        public override void Reset(bool suppressSpinner)
        {
            // ToList takes the dirty tabs before any Reset runs and changes their state.
            Tabs.Where(v => v.IsDirty).ToList().ForEach(v => v.Reset());
            ResetChangeStatus();
        }

        public override void Unload()
        {
            base.Unload();
            UnloadTabs();
            // Keeps the shown channel's id for the next Handle; with none shown, the earlier
            // remembered id stays.
            _channelIdToLoad = _prevSelectedItem?.Id ?? _channelIdToLoad;
            _prevSelectedItem = null;
        }

        protected override void OnLogout()
        {
            base.OnLogout();
            UnloadTabs();
            // Unlike Unload, the shown channel's id is not copied to _channelIdToLoad, so a later
            // Handle falls back to the id remembered before.
            _prevSelectedItem = null;
        }

        public override void Dispose()
        {
            // Tabs first, then the tree this section holds, then the base.
            UnloadTabs();
            ResourceTreeVm.Dispose();
            base.Dispose();
        }
    }
}
