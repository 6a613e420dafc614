using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Prism.Ioc;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting;

namespace Dravavik.Configuration.ViewModels.Resources.VideoChannels
{
    /// <summary>
    /// The settings of one video channel: its tabs (CreateTabs), each given its own strategy visitor
    /// and initialised with the channel and metaInfo (the channels beside it, which the
    /// copy-to-other-channels dialog offers), and the channel's video, which the selected tab is
    /// loaded with. It is dirty, or in error, while any tab is.
    /// </summary>
    public class DefaultChannelVm : ChangeNotifier
    {
        protected List<SettingBaseVm> _tabItemList;
        private SettingBaseVm _selectedBaseVm;

        public DefaultChannelVm(ResourceModel resourceModel, object metaInfo)
        {
            ResourceModel = resourceModel;
            ConfigVideoResourceVm = ResourceFactory.GetResourceVm(resourceModel) as ConfigVideoResourceVm;
            CreateTabs();
            foreach (var tab in _tabItemList)
            {
                tab.AcceptVisitor(ContainerLocator.Container.Resolve<IConfigAvStrategyVisitor>(nameof(NvrVideoStrategyVisitor)));
                tab.InitSetting(resourceModel, metaInfo);
                tab.PropertyChanged += Tab_PropertyChanged;
            }
        }

        public ResourceModel ResourceModel { get; }

        /// <summary>
        /// The channel's video, shown beside the tabs (masks, PTZ and 360° views are drawn on it).
        /// </summary>
        public ConfigVideoResourceVm ConfigVideoResourceVm { get; }

        public List<SettingBaseVm> VideoChannelSettingList => _tabItemList;

        /// <summary>
        /// The shown tab: the one left is unloaded, the new one loaded with the channel's video.
        /// </summary>
        public SettingBaseVm SelectedBaseVm
        {
            get => _selectedBaseVm;
            set
            {
                if (ReferenceEquals(_selectedBaseVm, value))
                    return;
                _selectedBaseVm?.Unload();
                SetProperty(ref _selectedBaseVm, value);
                _selectedBaseVm?.Load(ConfigVideoResourceVm);
            }
        }

        /// <summary>
        /// The tabs of a fixed camera; the list order is the tab order.
        /// </summary>
        protected virtual void CreateTabs()
        {
            _tabItemList = new[] { "ChannelPropVm", "StreamSettingVm", "RecordingSettingVm", "PictureSettingVm", "MaskSettingVm", "Camera360SettingVm" }
                .Select(name => (SettingBaseVm)ContainerLocator.Container.Resolve(typeof(SettingBaseVm), name))
                .ToList();
        }

        private void Tab_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsDirty))
                SetDirty(_tabItemList.Any(v => v.IsDirty));
            else if (e.PropertyName == nameof(HasError))
                SetError(_tabItemList.Any(v => v.HasError));
        }

        /// <summary>
        /// Saves the tabs with unsaved changes; true when every one of them saved.
        /// </summary>
        public async Task<bool> Save(bool suppressSpinner)
        {
            var saved = true;
            foreach (var tab in _tabItemList.Where(v => v.IsDirty).ToList())
            {
                saved &= await tab.Save(suppressSpinner);
            }
            return saved;
        }

        public void Reset()
        {
            _tabItemList.Where(v => v.IsDirty).ToList().ForEach(v => v.Reset());
        }

        public override void Dispose()
        {
            SelectedBaseVm?.Unload();
            foreach (var tab in _tabItemList)
            {
                tab.PropertyChanged -= Tab_PropertyChanged;
                tab.Dispose();
            }
            ConfigVideoResourceVm?.Dispose();
            base.Dispose();
        }
    }
}
