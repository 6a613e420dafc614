/*
 * Edits a channel's audio streams and its streaming protocol. LoadServerSetting fetches the
 * protocol, reads the streams from the service's cache and fetches each stream's options. It then
 * replaces the StreamItemVm list, moving the registration from the old items to the new ones. Each
 * StreamItemVm keeps its loaded AudioStream as a baseline and limits the rates to what the chosen
 * encoding allows, while the tab itself tracks only the protocol. Save sends each dirty stream and
 * the changed protocol in separate calls and moves each baseline forward only for the calls that
 * succeed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App.UserSettings.Enums;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.ViewModels.Resources.AudioChannels.AudioChannelSetting
{
    /// <summary>
    /// The streams tab of an audio channel: each stream's encoding, bit rate and sample rate from the
    /// options its device offers, and the channel's streaming protocol; saved through
    /// IAudioChannelService.
    /// </summary>
    public class StreamSettingVm : SettingBaseVm
    {
        private readonly IAudioChannelService _audioChannelService;
        private readonly IConfigNotificationService _configNotificationService;
        private ObservableCollection<StreamItemVm> _streamSettingModelList = new();
        private StreamingProtocol _communicationProtocol;
        /// <summary>
        /// The protocol as last loaded or saved: the baseline for CommunicationProtocol's dirty
        /// check and for deciding whether Save sends it.
        /// </summary>
        private StreamingProtocol _loadedProtocol;

        public StreamSettingVm(IAudioChannelService audioChannelService, IConfigNotificationService configNotificationService)
        {
            _audioChannelService = audioChannelService;
            _configNotificationService = configNotificationService;
            Header = "Streams";
            IconKey = ConfigIconKeys.Streams;
            // Only the protocol is registered as a property here; the stream items are registered
            // as objects in LoadServerSetting.
            RegisterProp(nameof(CommunicationProtocol), () => CommunicationProtocol != _loadedProtocol);
        }

        public List<StreamingProtocol> Protocols { get; } = [StreamingProtocol.TCP, StreamingProtocol.UDP];

        public StreamingProtocol CommunicationProtocol
        {
            get => _communicationProtocol;
            set => SetProperty(ref _communicationProtocol, value);
        }

        public ObservableCollection<StreamItemVm> StreamSettingModelList
        {
            get => _streamSettingModelList;
            set => SetProperty(ref _streamSettingModelList, value);
        }

        public override async void InitSetting(ResourceModel resourceModel, object metaInfo)
        {
            try
            {
                base.InitSetting(resourceModel, metaInfo);
                if (resourceModel == null) return;
                AvStrategyVisitor?.AcceptHost(this, resourceModel);
                await LoadServerSetting();
                if (metaInfo is List<ResourceModel> channels)
                {
                    ConfigureApplyToDialog(_audioChannelService, _configNotificationService, channels, Reset);
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// The streams come from the service's cache, which the section fills for the channel
        /// (LoadSettingResources) before the tabs load.
        /// </summary>
        private async Task LoadServerSetting()
        {
            ShowProgressSpinner();
            var id = _resourceModel.Id;
            // With no protocol record the channel loads as TCP and is clean until the user changes
            // it.
            _loadedProtocol = (await _audioChannelService.GetStreamingProtocol(id))?.CommunicationProtocol.MapToStreamingProtocol() ?? StreamingProtocol.TCP;
            var items = new List<StreamItemVm>();
            // Not awaited: it reads the cache that LoadSettingResources filled, and a null result
            // means no streams.
            foreach (var stream in _audioChannelService.GetAudioStreams(id) ?? [])
            {
                // Options are fetched one stream after another; a null result leaves the stream
                // with only its own encoding to choose.
                var options = await _audioChannelService.GetStreamingOptions(stream.Id);
                items.Add(new StreamItemVm(stream, options?.Options));
            }

            // The old items are unregistered before the list is replaced and the new ones
            // registered after it, so only the shown items are tracked.
            StreamSettingModelList.ToList().ForEach(v => RegisterObject(v, true));
            StreamSettingModelList = new ObservableCollection<StreamItemVm>(items);
            items.ForEach(v => RegisterObject(v));
            // Setting the loaded protocol must not mark the tab dirty.
            _suppressDirtyChanges = true;
            CommunicationProtocol = _loadedProtocol;
            _suppressDirtyChanges = false;
            ResetChangeStatus();
            HideProgressSpinner();
        }

        public override async void Reset()
        {
            try
            {
                if (_resourceModel != null)
                {
                    await LoadServerSetting();
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Saves the changed streams, then the protocol when it changed; stays dirty when one fails.
        /// </summary>
        public override async Task<bool> Save(bool suppressSpinner)
        {
            // There is no HasError check here, only the model check.
            if (_resourceModel == null) return false;
            ShowGlobalSpinner = !suppressSpinner;
            try
            {
                var result = true;
                // A stream that fails keeps its values and stays dirty, and the loop goes on with
                // the rest.
                foreach (var item in StreamSettingModelList.Where(v => v.IsDirty))
                {
                    // On success AcceptChanges moves the item's baseline to the values that were
                    // sent.
                    if (await _audioChannelService.UpdateAudioStream(item.GetModel(), item.Id))
                        item.AcceptChanges();
                    else
                        result = false;
                }

                // E.g. TCP loaded and UDP chosen sends UDP and, on success, makes UDP the new
                // baseline.
                if (CommunicationProtocol != _loadedProtocol)
                {
                    var model = new StreamComProtocol { CommunicationProtocol = CommunicationProtocol.MapToApiStreamingProtocol() };
                    if (await _audioChannelService.UpdateStreamingProtocol(model, _resourceModel.Id))
                        _loadedProtocol = CommunicationProtocol;
                    else
                        result = false;
                }

                // After a partial failure the items that did save are already clean through
                // AcceptChanges; only a full success resets the tab and writes the audit.
                if (result)
                {
                    ResetChangeStatus();
                    await AuditUpdate($"Stream settings changed for {_resourceModel.Name}");
                }
                return result;
            }
            finally
            {
                ShowGlobalSpinner = false;
            }
        }
    }

    /// <summary>
    /// One audio stream: the encodings its device offers, and the bit rates and sample rates of the
    /// chosen encoding. Choosing another encoding keeps a value the new encoding allows, else takes
    /// its first one. Dirty while a value differs from the stream's.
    /// </summary>
    public class StreamItemVm : ChangeNotifier
    {
        /// <summary>
        /// The stream as loaded; edits are compared with it, and AcceptChanges writes the saved
        /// values into it.
        /// </summary>
        private readonly AudioStream _stream;
        /// <summary>
        /// Each entry gives the bit rates and sample rates for one encoding.
        /// </summary>
        private readonly List<ASOptions> _options;
        private AudioEncodings _selectedEncoding;
        private List<int> _bitRates = [];
        private List<int> _sampleRates = [];
        private int _selectedBitRate;
        private int _selectedSampleRate;

        public StreamItemVm(AudioStream stream, List<ASOptions> options)
        {
            _stream = stream;
            _options = options ?? [];
            // The encodings the device offers, each once; the stream's own encoding goes first
            // when the device does not list it, so the current value can still be shown.
            Encodings = _options.Select(v => v.EncodingType).Distinct().ToList();
            if (!Encodings.Contains(stream.Encoding))
                Encodings.Insert(0, stream.Encoding);
            // Set on the field, so OnEncodingChanged runs once, directly below, instead of through
            // the setter.
            _selectedEncoding = stream.Encoding;
            // Fills the rate lists before the stream's own rates are assigned.
            OnEncodingChanged();
            // The stream's own rates replace any first-of-list choice OnEncodingChanged made, even
            // when they are not in the lists.
            SelectedBitRate = stream.BitRate;
            SelectedSampleRate = stream.SampleRate;
            // Registered only after the initial values are in place.
            RegisterProp(nameof(SelectedEncoding), IsChanged);
            RegisterProp(nameof(SelectedBitRate), IsChanged);
            RegisterProp(nameof(SelectedSampleRate), IsChanged);
        }

        public Guid Id => _stream.Id;

        public string Name => _stream.Name;

        public List<AudioEncodings> Encodings { get; }

        public AudioEncodings SelectedEncoding
        {
            get => _selectedEncoding;
            set => SetProperty(ref _selectedEncoding, value, OnEncodingChanged);
        }

        public List<int> BitRates
        {
            get => _bitRates;
            private set => SetProperty(ref _bitRates, value);
        }

        public List<int> SampleRates
        {
            get => _sampleRates;
            private set => SetProperty(ref _sampleRates, value);
        }

        public int SelectedBitRate
        {
            get => _selectedBitRate;
            set => SetProperty(ref _selectedBitRate, value);
        }

        public int SelectedSampleRate
        {
            get => _selectedSampleRate;
            set => SetProperty(ref _selectedSampleRate, value);
        }

        private void OnEncodingChanged()
        {
            // Takes the first entry for the encoding; with none, both lists are empty and the
            // selected rates stay as they are.
            var option = _options.FirstOrDefault(v => v.EncodingType == SelectedEncoding);
            BitRates = option?.BitRateList ?? [];
            SampleRates = option?.SampleRateList ?? [];
            // E.g. bit rate 64000 with a new list of 32000 and 48000 becomes 32000; a value in the
            // list, or any value with an empty list, stays.
            if (BitRates.Count > 0 && !BitRates.Contains(SelectedBitRate))
                SelectedBitRate = BitRates[0];
            if (SampleRates.Count > 0 && !SampleRates.Contains(SelectedSampleRate))
                SelectedSampleRate = SampleRates[0];
        }

        private bool IsChanged()
        {
            // Compared field by field with the stream, so switching the encoding away and back
            // with the rates restored counts as clean again.
            return SelectedEncoding != _stream.Encoding || SelectedBitRate != _stream.BitRate || SelectedSampleRate != _stream.SampleRate;
        }

        /// <summary>
        /// The encoding is sent as the enum's name.
        /// </summary>
        public ASOptionSettings GetModel() => new()
        {
            BitRate = SelectedBitRate,
            Encoding = SelectedEncoding.ToString(),
            Name = Name,
            SampleRate = SelectedSampleRate
        };

        /// <summary>
        /// Takes the saved values as the stream's own.
        /// </summary>
        public void AcceptChanges()
        {
            _stream.Encoding = SelectedEncoding;
            _stream.BitRate = SelectedBitRate;
            _stream.SampleRate = SelectedSampleRate;
            ResetChangeStatus();
        }
    }
}
