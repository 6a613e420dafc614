/*
 * A configuration section for video channels. It loads video source resources into a shared
 * resource tree and receives tree selections through a command. For each selected item it swaps in
 * a settings view model, PTZ or default. Before it leaves a channel with unsaved edits, it shows a
 * save dialog and awaits a TaskCompletionSource whose result means save, discard or cancel. Unload
 * drops the channel view model and remembers the selected item's id, so that Handle can reload it
 * later. Save, Reset, Dispose and OnLogout call the base section first and then the current
 * channel view model.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Microsoft.Win32;
using Prism.Commands;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Extensions;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.ViewModels.Resources.Common;
using Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting;

namespace Dravavik.Configuration.ViewModels.Resources.VideoChannels
{
    internal class VideoChannelConfigVm : ConfigSectionBaseVm
    {
        #region private fields

        /// <summary>
        /// Tree item whose channel is loaded now. It is reselected when a switch is cancelled or a
        /// channel save fails, and deselected when a different item is chosen.
        /// </summary>
        private ResourceTreeItem _prevSelectedItem;
        /// <summary>
        /// Id captured in Unload and looked up again by Handle. It is Guid.Empty when nothing was
        /// selected.
        /// </summary>
        private Guid _selectedItemBeforeUnload;
        #endregion

        #region constructor

        #endregion

        #region public properties

        /// <summary>
        /// The selection command is handed to the tree before LoadResources runs. The tree is
        /// limited to VideoSource resources.
        /// </summary>
        public VideoChannelConfigVm(ResourceTreeVm resourceTreeVm)
        {
            DisplayName = "Video Channels";
            IconKey = IconKeys.VideoChannels;
            SectionCategory = SectionCategory.Resources;
            Order = 2;
            ResourceTreeVm = resourceTreeVm;
            ResourceTreeVm.SelectedItemCommand = SelectedItemCommand;
            ResourceTreeVm.LoadResources([ResourceType.VideoSource]);

            TrackErrors = true;
            Init();
        }

        #endregion

        /// <summary>
        /// Returns true only for Channels, Resource or VideoSource. Any other enum value, or a
        /// context that is not a ConfigTypeEnum, returns false.
        /// </summary>
        public override bool CanHandle(object context)
        {
            if (context is ConfigTypeEnum ctype)
            {
                switch (ctype)
                {
                    case ConfigTypeEnum.Channels:
                    case ConfigTypeEnum.Resource:
                    case ConfigTypeEnum.VideoSource:
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Changes the tree only when this section is selected, but writes the audit entry in every
        /// case. A Guid of a known item clears the selection, selects that item and expands its
        /// parent. An unknown Guid or any other metaInfo leaves the selection as it is.
        /// </summary>
        public override async Task Handle(object metaInfo)
        {
            if (IsSelected)
            {
                if (metaInfo is Guid guid)
                {
                    var resItem = ResourceTreeVm.GetResourceTreeItem(guid);

                    if (resItem != null)
                    {
                        ResourceTreeVm.ClearSelection();
                        resItem.IsSelected = true;
                        resItem.Parent.IsExpanded = true;   
                    }
                }

                ResourceTreeVm.IsExpanded = true;

                // If Video resource settings are visible AND Item change happens,
                // Pass Command to child class so that Child class exits its current properties
                // to return to landing page
                if (VideoResourceTypeVm == null)
                {
                    // After Unload no channel is loaded, so the remembered item is reloaded. If
                    // the lookup yields null (for example Guid.Empty), ExecuteSelectedItemCommand
                    // only clears Name and NavigatePath.
                    var prevSelectedItemBeforeUnloadVm = ResourceTreeVm.GetResourceTreeItem(_selectedItemBeforeUnload);

                    ExecuteSelectedItemCommand(prevSelectedItemBeforeUnloadVm);
                }
                else
                {
                    if (VideoResourceTypeVm.SelectedBaseVm != null)
                        VideoResourceTypeVm.SelectedBaseVm.IsSelected = false;

                    // Moves the loaded channel back to its first settings page. This needs a
                    // non-empty VideoChannelSettingList.
                    VideoResourceTypeVm.SelectedBaseVm = VideoResourceTypeVm.VideoChannelSettingList[0];
                    VideoResourceTypeVm.SelectedBaseVm.IsSelected = true;
                }
            }

            await _auditLogger.Log("ConfigVideoChannel", "Navigation", "Click", $"Clicked to: {nameof(IconKeys.VideoChannels)}");
        }

        #region ICommand property

        #region SelectedItemCommand

        /// <summary>
        /// Gets or sets the ResourceTreeVm property value.
        /// </summary>
        public ResourceTreeVm ResourceTreeVm
        {
            get => _resourceTreeVm;
            set => SetProperty(ref _resourceTreeVm, value);
        }

        private ResourceTreeVm _resourceTreeVm;

        /// <summary>
        /// Gets or sets the Name property value.
        /// </summary>
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        private string _name;

        public bool ShowGlobalSpinner
        {
            get => _showGlobalSpinner;
            set => SetProperty(ref _showGlobalSpinner, value);
        }

        private bool _showGlobalSpinner;

        /// <summary>
        /// Created on first access. The constructor gives this same instance to the tree.
        /// </summary>
        public DelegateCommand<ResourceTreeItem> SelectedItemCommand
            => _selectedItemCommand ??= new DelegateCommand<ResourceTreeItem>(ExecuteSelectedItemCommand);

        private DelegateCommand<ResourceTreeItem> _selectedItemCommand;


        /// <summary>
        /// Runs as async void, and the catch swallows every exception, so failures leave the state
        /// as it was at the point of the throw. The main branch runs only for a non-null, selected
        /// item whose resource id differs from the loaded channel's id, so clicking the loaded
        /// channel again does nothing. A null or deselected item only clears Name and NavigatePath.
        /// </summary>
        private async void ExecuteSelectedItemCommand(ResourceTreeItem selectedItem)
        {
            try
            {
                if (selectedItem != null && selectedItem.ResourceModel?.Id != VideoResourceTypeVm?.ResourceModel?.Id && selectedItem.IsSelected)
                {
                    int? oldSettingBaseVmIndex = null;

                    var typeInfo = (Type)null;

                    if (_prevSelectedItem != null)
                    {
                        if (_prevSelectedItem.ResourceModel?.Id != selectedItem.ResourceModel?.Id)
                        {
                            // The old item is deselected only when it is a different resource.
                            _prevSelectedItem.IsSelected = false; // IsSelected for landing page
                        }
                    }

                    if (VideoResourceTypeVm != null)
                    {
                        // The dialog result decides the next step. True saves the section and then
                        // the channel. False discards the edits with Reset(true). Null cancels:
                        // the previous item is reselected and the current channel stays loaded.
                        if (VideoResourceTypeVm.IsDirty)
                        {
                            _tcs = new TaskCompletionSource<bool?>();
                            ShowDialog(SaveDialogVm);

                            var saveDialogResult = await _tcs.Task;

                            HideDialog(SaveDialogVm);
                            _tcs = null;

                            if (saveDialogResult != null)
                            {
                                if (saveDialogResult.Value)
                                {
                                    await base.Save(true);

                                    // If the channel save fails, the current channel stays loaded
                                    // with its edits and the previous tree item is reselected.
                                    if (!await VideoResourceTypeVm.Save(true))
                                    {
                                        if (_prevSelectedItem != null)
                                            _prevSelectedItem.IsSelected = true;

                                        return;
                                    }

                                    ResetChangeStatus();
                                }
                                else
                                {
                                    Reset(true);
                                }
                            }
                            else
                            {
                                if (_prevSelectedItem != null)
                                    _prevSelectedItem.IsSelected = true;

                                return;
                            }
                        }

                        // Records which settings page was open: its index, 0 when none was
                        // selected, or -1 from IndexOf when the page is not in the list.
                        oldSettingBaseVmIndex = VideoResourceTypeVm.SelectedBaseVm == null ? 0 : VideoResourceTypeVm.VideoChannelSettingList.IndexOf(VideoResourceTypeVm.SelectedBaseVm);

                        // Also keeps the page's type, so that the same kind of page can be found
                        // in the new channel's list, whose contents may differ between PTZ and
                        // default channels.
                        typeInfo = VideoResourceTypeVm.SelectedBaseVm?.GetType();
                        VideoResourceTypeVm.Dispose();
                        // The old view model is disposed and passed to RegisterObject with true.
                        // The new one gets false further down.
                        RegisterObject(VideoResourceTypeVm, true);

                    }

                    Name = selectedItem.Name;
                    NavigatePath = selectedItem.Parent?.Name;
                    // The metainfo is the list of resource models of every sibling under the
                    // selected item's parent. It is null if there is no parent.
                    var videoResourceTypeVm = GetVideoResourceType(selectedItem.ResourceModel, selectedItem.Parent?.Items.Select(v => v.ResourceModel).ToList());
                    videoResourceTypeVm.RunContext = RunContext;
                    
                    // A null index (no previous channel), 0 or -1 fails this test. Example: the
                    // old page was at index 2 with type X. FindIndex looks for X in the new list
                    // and falls back to index 0 if X is missing. When the old page was the first
                    // one, the new view model keeps its own selection, or gets page 0 if it has
                    // none.
                    if(oldSettingBaseVmIndex > 0)
                    {
                        var newSettingBaseVmIndex = (typeInfo == null) ? 0 : videoResourceTypeVm.VideoChannelSettingList.FindIndex(v => v.GetType() == typeInfo);

                        videoResourceTypeVm.SelectedBaseVm = videoResourceTypeVm.VideoChannelSettingList[newSettingBaseVmIndex >= 0 ? newSettingBaseVmIndex : 0];
                        videoResourceTypeVm.SelectedBaseVm.IsSelected = true;    
                    }
                    else
                    {
                        if(videoResourceTypeVm.SelectedBaseVm == null)
                        {
                            videoResourceTypeVm.SelectedBaseVm = videoResourceTypeVm.VideoChannelSettingList[0];
                            videoResourceTypeVm.SelectedBaseVm.IsSelected = true;  
                        }
                    }

                    VideoResourceTypeVm = videoResourceTypeVm;
                    RegisterObject(VideoResourceTypeVm, false);

                    // Clears the section's change status and stores the item that the next switch
                    // will compare against and possibly reselect.
                    ResetChangeStatus();
                    _prevSelectedItem = selectedItem;
                }
                else if (selectedItem == null || !selectedItem.IsSelected)
                {
                    Name = string.Empty;
                    NavigatePath = string.Empty;
                }
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// Builds a PtzChannelVm when AllowPTZMode is true and a DefaultChannelVm otherwise, which
        /// includes a null resourceModel.
        /// </summary>
        private static DefaultChannelVm GetVideoResourceType(ResourceModel resourceModel, object metainfo)
        {
            if (resourceModel?.AllowPTZMode == true)
            {
                return new PtzChannelVm(resourceModel, metainfo);
            }
            else
            {
                return new DefaultChannelVm(resourceModel, metainfo);
            }
        }

        #endregion

        public DefaultChannelVm VideoResourceTypeVm
        {
            get => _videoResourceTypeVm;
            set => SetProperty(ref _videoResourceTypeVm, value);
        }

        private DefaultChannelVm _videoResourceTypeVm;
        #endregion

        /// <summary>
        /// Disposes the previous tree item and the channel view model, and clears the channel. The
        /// _prevSelectedItem reference itself is kept.
        /// </summary>
        protected override void OnLogout()
        {
            base.OnLogout();
            _prevSelectedItem?.Dispose();
            VideoResourceTypeVm?.Dispose();
            VideoResourceTypeVm = null;
        }

        /// <summary>
        /// The base section is always saved first. Change status is reset only when a channel is
        /// loaded and its Save returns true. Without a channel, only the base is saved.
        /// </summary>
        public override async Task Save(bool suppressSpinner)
        {
            await base.Save(suppressSpinner);
            if (VideoResourceTypeVm != null)
            {
                if (await VideoResourceTypeVm.Save(suppressSpinner))
                {
                    ResetChangeStatus();
                }
            }
        }

        /// <summary>
        /// The channel is disposed and passed to RegisterObject with true before the property is
        /// cleared. The previous item's id must be read before _prevSelectedItem is set to null, or
        /// Handle would have nothing to restore.
        /// </summary>
        public override void Unload()
        {
            base.Unload();
            VideoResourceTypeVm?.Dispose();
            RegisterObject(VideoResourceTypeVm, true);
            VideoResourceTypeVm = null;
            _selectedItemBeforeUnload = _prevSelectedItem?.Id ?? Guid.Empty;
            _prevSelectedItem = null;
        }

        /// <summary>
        /// Resets the base section and the change status, then the loaded channel if there is one.
        /// </summary>
        public override void Reset(bool suppressSpinner)
        {
            base.Reset(suppressSpinner);
            ResetChangeStatus();
            VideoResourceTypeVm?.Reset();
        }

        /// <summary>
        /// Disposes the channel view model but leaves the VideoResourceTypeVm property set.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            VideoResourceTypeVm?.Dispose();
        }
    }
}
