/*
 * Fills the channel's tab list with seven setting view models, each fetched by name from the Prism
 * container.
 */
using System.Collections.Generic;
using Dravavik.Common.Models;
using Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting;
using Prism.Ioc;
namespace Dravavik.Configuration.ViewModels.Resources.VideoChannels
{
    public class PtzChannelVm : DefaultChannelVm
    {
        /// <summary>
        /// Does no setup of its own and passes both arguments unchanged to the DefaultChannelVm
        /// constructor.
        /// </summary>
        public PtzChannelVm(ResourceModel resourceModel, object metaInfo) : base(resourceModel, metaInfo)
        {

        }

        protected override void CreateTabs()
        {
            // Each call assigns a new list, so the field stops referring to any earlier tab
            // instances. Entries keep the written order, with the PTZ and Camera360 tabs after the
            // mask tab. Each cast throws if a name resolves to an object that is not a
            // SettingBaseVm.
            this._tabItemList = new List<SettingBaseVm>
            {
                
                (SettingBaseVm)ContainerLocator.Container.Resolve(typeof(SettingBaseVm), "ChannelPropVm"),
                (SettingBaseVm)ContainerLocator.Container.Resolve(typeof(SettingBaseVm), "StreamSettingVm"),
                (SettingBaseVm)ContainerLocator.Container.Resolve(typeof(SettingBaseVm), "RecordingSettingVm"),
                (SettingBaseVm)ContainerLocator.Container.Resolve(typeof(SettingBaseVm), "PictureSettingVm"),
                (SettingBaseVm)ContainerLocator.Container.Resolve(typeof(SettingBaseVm), "MaskSettingVm"),
                (SettingBaseVm)ContainerLocator.Container.Resolve(typeof(SettingBaseVm), "PtzSettingVm"),
                (SettingBaseVm)ContainerLocator.Container.Resolve(typeof(SettingBaseVm), "Camera360SettingVm")

            };
        }
    }
}
