using System;
using System.Reactive.Linq;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers.ResourceVmVisitor;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using AudioChannelSetting = Dravavik.Configuration.ViewModels.Resources.AudioChannels.AudioChannelSetting;
using VideoChannelSetting = Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting;
using Status = Dravavik.Common.UI.Helpers.ResourceVmVisitor.Status;

namespace Dravavik.Configuration.Helper
{
    /// <summary>
    /// Tells a channel's settings tab whether the recorder (NVR) that holds the channel can be
    /// reached: the NVR strategy while it can, Disconnected while its device status says it is
    /// disconnected (at first, while the channel is offline). The tab is visited at once and on
    /// every change.
    /// </summary>
    public class NvrAudioStrategyVisitor : IConfigAvStrategyVisitor
    {
        private readonly IResourceNotificationService _resourceNotificationService;
        private IDisposable _subscription;
        private StrategyModel _strategyModel = new(StrategyType.NVR, Status.None);

        public NvrAudioStrategyVisitor(IResourceNotificationService resourceNotificationService)
        {
            _resourceNotificationService = resourceNotificationService;
        }

        public void AcceptHost(VideoChannelSetting.SettingBaseVm settingVm, ResourceModel resourceModel)
        {
            Watch(resourceModel, settingVm.Visit);
        }

        public void AcceptHost(AudioChannelSetting.SettingBaseVm settingVm, ResourceModel resourceModel)
        {
            Watch(resourceModel, settingVm.Visit);
        }

        public void AcceptHost(AVBaseResourceVm videoResourceVm, ISystemLogger logger = null)
        {
            videoResourceVm.Visit(_strategyModel);
        }

        public StrategyModel GetStrategy() => _strategyModel;

        private void Watch(ResourceModel resourceModel, Action<StrategyModel> visit)
        {
            _subscription?.Dispose();
            Update(resourceModel.IsOffline ? StrategyType.Disconnected : StrategyType.NVR, visit);
            _subscription = _resourceNotificationService?.SubscribeResourceEvents(resourceModel.NvrId)
                .Where(e => e.EventType == EventType.DeviceStatus
                            && e.EventState is EventState.Connected or EventState.Disconnected)
                .Subscribe(e => Update(e.EventState == EventState.Connected ? StrategyType.NVR : StrategyType.Disconnected, visit));
        }

        private void Update(StrategyType strategyType, Action<StrategyModel> visit)
        {
            _strategyModel = new StrategyModel(strategyType, strategyType == StrategyType.NVR ? Status.Online : Status.Offline);
            visit(_strategyModel);
        }

        public void Dispose()
        {
            _subscription?.Dispose();
            _subscription = null;
        }
    }
}
