/*
 * Tests three audio channel tabs over a hand-written IAudioChannelService fake: the recording
 * tab's retention, an output channel's properties, and a stream's encoding choices. The fake
 * returns completed tasks with canned data. It keeps the last recording setting and the last
 * speaker properties it was asked to save, so the tests can read back what Save sent.
 */
using Prism.Ioc;
using Prism.Unity;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Enums;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.Resources.AudioChannels.AudioChannelSetting;
using Xunit;

namespace Dravavik.Tests.Configuration;

[Collection(nameof(ContainerLocator))]
public class AudioMonitorsTests
{
    // The tabs resolve their logger through the container that other tests set; an empty one gives none.
    public AudioMonitorsTests() => ContainerLocator.SetContainerExtension(new UnityContainerExtension());

    /// <summary>The audio channel settings of the server, as IAudioChannelService hands them over.</summary>
    private class FakeAudioChannelService : IAudioChannelService
    {
        /// <summary>
        /// Returned by GetRecordingSettings; it stays null unless a test sets it.
        /// </summary>
        public RecordingSetting Recording;
        /// <summary>
        /// These hold the last arguments of the two update calls; each update reports success when
        /// its argument is non-null.
        /// </summary>
        public RecordingSetting SavedRecording;
        public UpdateAudioPropParam SavedSpeaker;

        public Task LoadSettingResources(Guid resourceId) => Task.CompletedTask;
        public List<AudioStream> GetAudioStreams(Guid resourceId) => [];
        public Task<StreamComProtocol> GetStreamingProtocol(Guid id) => Task.FromResult<StreamComProtocol>(null);
        public Task<AudioStreamingOptions> GetStreamingOptions(Guid streamId) => Task.FromResult<AudioStreamingOptions>(null);
        public Task<RecordingSetting> GetRecordingSettings(string resourceId) => Task.FromResult(Recording);
        /// <summary>
        /// The generic properties route reports failure, so the output-channel test passes only if
        /// its save goes through UpdateSpeakerChannelProperties.
        /// </summary>
        public Task<bool> UpdateChannelProperties(UpdateAudioPropParam resourceParam) => Task.FromResult(false);
        public Task<bool> UpdateAudioStream(ASOptionSettings stream, Guid streamId) => Task.FromResult(true);
        public Task<bool> UpdateRecordingSetting(RecordingSetting recordingSetting, Guid resourceId) => Task.FromResult((SavedRecording = recordingSetting) != null);
        public Task<bool> UpdateStreamingProtocol(StreamComProtocol streamComProtocol, Guid id) => Task.FromResult(true);
        public Task<bool> UpdateAudiosCopySettings(ApplyToRequestModel requestModel) => Task.FromResult(true);
        public Task<bool> UpdateSpeakerChannelProperties(UpdateAudioPropParam resourceParam) => Task.FromResult((SavedSpeaker = resourceParam) != null);
    }

    [Fact]
    public async Task TheRecordingTabLoadsTheRetentionAndSavesItBackWithThePlans()
    {
        var service = new FakeAudioChannelService { Recording = new RecordingSetting { Enabled = true, MaxRetention = "P30D", Plans = [new Plan()] } };
        var tab = new RecordingSettingVm(service, null);
        // The resource is an audio source, and its retention "P30D" is an ISO 8601 duration of 30
        // days.
        tab.InitSetting(new ResourceModel { Id = Guid.NewGuid(), ResourceType = ResourceType.AudioSource }, null);

        // A set MaxRetention turns LimitRetention on and is shown as a count of days.
        Assert.True(tab.LimitRetention);
        Assert.Equal(30, tab.RetentionDuration);
        Assert.False(tab.IsDirty);

        // A retention of zero days is an error.
        tab.RetentionDuration = 0;
        Assert.True(tab.HasError);

        tab.RetentionDuration = 10;
        Assert.False(tab.HasError);
        Assert.True(tab.IsDirty);
        Assert.True(await tab.Save(true));
        // Ten days is written back as the duration P10D.
        Assert.Equal("P10D", service.SavedRecording.MaxRetention);
        // The plans list is handed back by reference, not rebuilt.
        Assert.Same(service.Recording.Plans, service.SavedRecording.Plans);
        // A successful save makes the saved values the new baseline.
        Assert.False(tab.IsDirty);
    }

    [Fact]
    public async Task AnAudioOutputsPropertiesGoThroughTheSpeakerRouteAndNeedAName()
    {
        var service = new FakeAudioChannelService();
        var tab = new ChannelPropVm(service);
        tab.InitSetting(new ResourceModel { Id = Guid.NewGuid(), Name = "Speaker", ResourceType = ResourceType.AudioOutput }, null);

        // A blank name is an error and disables SaveCommand.
        tab.Name = " ";
        Assert.True(tab.HasError);
        Assert.False(tab.SaveCommand.CanExecute());

        tab.Name = "Hall speaker";
        Assert.True(await tab.Save(true));
        Assert.Equal("Hall speaker", service.SavedSpeaker.Name);
        Assert.False(tab.IsDirty);
    }

    [Fact]
    public void AnotherEncodingKeepsTheRatesItAllowsAndTakesItsFirstForTheOthers()
    {
        var stream = new AudioStream { Id = Guid.NewGuid(), Name = "Audio1", Encoding = AudioEncodings.AAC, BitRate = 64000, SampleRate = 16000 };
        // The stream starts on AAC at 64000 bit/s and 16000 Hz; each option lists the rates its
        // encoding allows.
        var item = new StreamItemVm(stream,
        [
            new ASOptions { EncodingType = AudioEncodings.AAC, BitRateList = [32000, 64000], SampleRateList = [16000] },
            new ASOptions { EncodingType = AudioEncodings.PCMU, BitRateList = [64000], SampleRateList = [8000] }
        ]);

        item.SelectedEncoding = AudioEncodings.PCMU;
        // PCMU allows 64000, so the bit rate is kept. It does not allow 16000 Hz, so the sample
        // rate takes PCMU's first entry, 8000.
        Assert.Equal(64000, item.SelectedBitRate);
        Assert.Equal(8000, item.SelectedSampleRate);
        Assert.True(item.IsDirty);
        // GetModel gives the encoding as its name string.
        Assert.Equal("PCMU", item.GetModel().Encoding);

        // Going back to AAC keeps 64000, which AAC allows. Once the sample rate is 16000 again,
        // every value matches the loaded one, so IsDirty clears.
        item.SelectedEncoding = AudioEncodings.AAC;
        item.SelectedSampleRate = 16000;
        Assert.False(item.IsDirty);
    }
}
