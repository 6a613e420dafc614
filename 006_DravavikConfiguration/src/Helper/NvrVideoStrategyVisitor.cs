using System;
using System.Reactive.Linq;
using ReactiveUI;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Helpers.ResourceVmVisitor;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using AudioChannelSetting = Dravavik.Configuration.ViewModels.Resources.AudioChannels.AudioChannelSetting;
using VideoChannelSetting = Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting;

namespace Dravavik.Configuration.Helper
{
    /// <summary>
    /// The strategy of a channel's settings tab: its settings are read from and written to the
    /// recorder through the application server, so the tab is told NVR while the server answers and
    /// Disconnected while it does not. The news comes on the UI thread, after the tab has started
    /// loading. Each tab gets its own visitor (transient registration).
    /// </summary>
    public class NvrVideoStrategyVisitor(IServerStatusNotifier serverStatusNotifier) : IConfigAvStrategyVisitor
    {
        private IDisposable _subscription;
        private StrategyModel _strategyModel;

        public void AcceptHost(VideoChannelSetting.SettingBaseVm settingVm, ResourceModel resourceModel) => Watch(settingVm.Visit);

        public void AcceptHost(AudioChannelSetting.SettingBaseVm settingVm, ResourceModel resourceModel) => Watch(settingVm.Visit);

        public void AcceptHost(AVBaseResourceVm videoResourceVm, ISystemLogger logger = null) => Watch(videoResourceVm.Visit);

        public StrategyModel GetStrategy() => _strategyModel;

        protected void Watch(Action<StrategyModel> visit)
        {
            _subscription?.Dispose();
            _subscription = serverStatusNotifier.ServerStatus
                .Select(isUp => new StrategyModel(isUp ? StrategyType.NVR : StrategyType.Disconnected, isUp ? Status.Online : Status.Offline))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(v =>
                {
                    _strategyModel = v;
                    visit(v);
                });
        }

        public void Dispose()
        {
            _subscription?.Dispose();
            _subscription = null;
        }
    }
}
