/*
 * Fills the new-stream dialog from the channel's compatible streaming options. Each option becomes
 * a StreamOptionVm that is loaded as a new stream from the option's first settings entry, and any
 * entries from an earlier Load are disposed and replaced.
 */
using Prism.Commands;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dravavik.Common.Models;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;

namespace Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting
{
    /// <summary>
    /// Content of the new-stream dialog: one entry per streaming option the channel still offers,
    /// each with its settings; SaveCommand adds the selected one.
    /// </summary>
    public class StreamConfigDialogVm : LocaleVm
    {
        private readonly IVideoChannelService _videoChannelService;
        private readonly ResourceModel _resourceModel;

        public DelegateCommand CancelCommand { get; set; }

        public DelegateCommand SaveCommand { get; set; }

        private List<StreamOptionVm> _streamConfigVmList;
        public List<StreamOptionVm> StreamConfigVmList
        {
            get => _streamConfigVmList;
            set => SetProperty(ref _streamConfigVmList, value);
        }

        public StreamConfigDialogVm(IVideoChannelService videoChannelService, ResourceModel resourceModel)
        {
            _videoChannelService = videoChannelService;
            _resourceModel = resourceModel;
        }

        /// <summary>Reads the compatible options of the channel; the first one starts selected.</summary>
        public async Task Load()
        {
            ShowProgressSpinner();
            var options = await _videoChannelService.GetCompatibleStreamingOptions(_resourceModel.Id);
            // Entries from an earlier Load are disposed before the list is replaced.
            StreamConfigVmList?.ForEach(v => v.Dispose());
            StreamConfigVmList = options?.Select(o =>
            {
                var vm = new StreamOptionVm { OptionId = o.OptionId };
                // With no stream, the entry starts from the option's first choices and the top of
                // each range. An option with no settings entries gets empty choices and zero
                // values.
                vm.LoadModel(null, o.Options?.FirstOrDefault());
                return vm;
            }).ToList() ?? new();
            if (StreamConfigVmList.Count > 0)
            {
                StreamConfigVmList[0].IsSelected = true;
            }
            HideProgressSpinner();
        }

        public override void Dispose()
        {
            StreamConfigVmList?.ForEach(v => v.Dispose());
            StreamConfigVmList = null;
            base.Dispose();
        }
    }
}
