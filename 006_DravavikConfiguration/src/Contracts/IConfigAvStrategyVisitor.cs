using System;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Contracts;
using AudioChannelSetting = Dravavik.Configuration.ViewModels.Resources.AudioChannels.AudioChannelSetting;
using VideoChannelSetting = Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting;

namespace Dravavik.Configuration.Contracts
{
    /// <summary>
    /// Provides a strict contract for visiting and orchestrating the population of host-specific 
    /// configuration settings. Acts as the structural definition of the Visitor Pattern for the Configuration Layer.
    /// </summary>
    public interface IConfigAvStrategyVisitor : IAVStrategyVisitor, IDisposable
    {
        /// <summary>
        /// Directs the host strategy to run its logic specifically against heavy-weight video configuration models.
        /// </summary>
        /// <param name="settingVm">The unified wrapper utilized by the configuration MVC view.</param>
        /// <param name="resourceModel">The backing pure data model (POCO) package.</param>
        void AcceptHost(VideoChannelSetting.SettingBaseVm settingVm, ResourceModel resourceModel);
        
        /// <summary>
        /// Directs the host strategy to run its logic specifically against audio and lightweight utility configuration models.
        /// </summary>
        /// <param name="settingVm">The unified wrapper utilized by the configuration MVC view.</param>
        /// <param name="resourceModel">The backing pure data model (POCO) package.</param>
        void AcceptHost(AudioChannelSetting.SettingBaseVm settingVm, ResourceModel resourceModel);
    }
}
