/*
 * Holds one stream's editable values together with the choices and ranges that one encoding
 * allows. LoadModel fills the choices from the options, and fills the values either from an
 * existing stream or, for a new one, from those choices. RegisterChanges then captures every value
 * so each later edit is compared against it, and ResetChangeStatus captures them again once the
 * values are accepted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting
{
    /// <summary>
    /// The editable settings of one video stream for one encoding: the stream's values, and the
    /// choices and ranges the device offers for that encoding. Dirty while a value differs from
    /// the loaded one.
    /// </summary>
    public class StreamOptionVm : ChangeNotifier
    {
        /// <summary>The compatible option this entry stands for, in the new-stream dialog.</summary>
        public Guid OptionId { get; set; }

        private bool _isSelected;
        public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }

        private string _name;
        public string Name { get => _name; set => SetProperty(ref _name, value); }

        public string Encoding { get; private set; }

        private string _encodingProfile;
        public string EncodingProfile { get => _encodingProfile; set => SetProperty(ref _encodingProfile, value); }

        private string _streamResolution;
        /// <summary>Width and height as "WIDTHXHEIGHT".</summary>
        public string StreamResolution { get => _streamResolution; set => SetProperty(ref _streamResolution, value); }

        private double _selectedFrameRate;
        public double SelectedFrameRate { get => _selectedFrameRate; set => SetProperty(ref _selectedFrameRate, value); }

        private bool _isConstantBitRate;
        public bool IsConstantBitRate { get => _isConstantBitRate; set => SetProperty(ref _isConstantBitRate, value); }

        private int _bitRate;
        public int BitRate { get => _bitRate; set => SetProperty(ref _bitRate, value); }

        private int _gopSize;
        public int GopSize { get => _gopSize; set => SetProperty(ref _gopSize, value); }

        private int _quality;
        public int Quality { get => _quality; set => SetProperty(ref _quality, value); }

        public List<string> Resolutions { get; private set; } = new();
        public List<double> FrameRates { get; private set; } = new();
        public List<string> Profiles { get; private set; } = new();
        public bool ConstantBitRateSupported { get; private set; }
        public BitrateRange BitrateRange { get; private set; }
        public GovLengthRange GovLengthRange { get; private set; }
        public QualityRange QualityRange { get; private set; }

        /// <summary>
        /// Takes the stream's values and the options of the encoding; without options the stream's
        /// own encoding and values stand, with no choices; without a stream (a new one) the first
        /// choices and the top of each range.
        /// </summary>
        public void LoadModel(VideoStream stream, Options options)
        {
            // The options' encoding wins; the stream's own encoding is used only when there are no
            // options, and with neither of them Encoding is null.
            Encoding = options?.Encoding ?? stream?.Encoding.ToString();
            // Resolutions use the same "WIDTHXHEIGHT" form as StreamResolution (1920 by 1080
            // becomes "1920X1080"), so a stream's resolution can match a list entry.
            Resolutions = options?.ResolutionsAvailable?.Select(r => $"{r.Width}X{r.Height}").ToList() ?? new();
            FrameRates = options?.FrameRates ?? new();
            Profiles = options?.Profiles ?? new();
            // Comparing with true turns missing options or an unset flag into false.
            ConstantBitRateSupported = options?.ConstantBitRateSupported == true;
            // Without options all three ranges are null, which the new-stream defaults below turn
            // into 0.
            BitrateRange = options?.BitrateRange;
            GovLengthRange = options?.GovLengthRange;
            QualityRange = options?.QualityRange;

            if (stream != null)
            {
                Name = stream.Name;
                EncodingProfile = stream.EncodingProfile.ToString();
                StreamResolution = $"{stream.ResolutionX}X{stream.ResolutionY}";
                SelectedFrameRate = stream.FPS;
                IsConstantBitRate = stream.ConstantBitRate;
                BitRate = stream.BitRateLimit;
                GopSize = stream.GopSize;
                // The cast drops any fraction of the stored quality.
                Quality = (int)stream.Quality;
            }
            else
            {
                // A new stream takes the first profile, resolution and frame rate offered, or null
                // and 0 when none is offered. It also takes the top of each range, so a bitrate
                // range with a maximum of 8192 gives BitRate 8192. Name and IsConstantBitRate keep
                // the values they already had.
                EncodingProfile = Profiles.FirstOrDefault();
                StreamResolution = Resolutions.FirstOrDefault();
                SelectedFrameRate = FrameRates.FirstOrDefault();
                BitRate = BitrateRange?.Max ?? 0;
                GopSize = GovLengthRange?.Max ?? 0;
                // The cast drops any fraction, so a range maximum of 4.5 would give Quality 4.
                Quality = (int)(QualityRange?.Max ?? 0);
            }
            RegisterChanges();
        }

        public override void ResetChangeStatus()
        {
            base.ResetChangeStatus();
            // Captures the values again after the base reset, so later edits are measured against
            // the values now held.
            RegisterChanges();
        }

        private void RegisterChanges()
        {
            // Each value is captured before the checks are registered, and each check is true
            // while the live value differs from its capture, so a value changed and then changed
            // back counts as unchanged. The frame-rate check compares doubles exactly.
            var name = Name;
            var profile = EncodingProfile;
            var resolution = StreamResolution;
            var frameRate = SelectedFrameRate;
            var constantBitRate = IsConstantBitRate;
            var bitRate = BitRate;
            var gopSize = GopSize;
            var quality = Quality;

            RegisterProp(nameof(Name), () => name != Name);
            RegisterProp(nameof(EncodingProfile), () => profile != EncodingProfile);
            RegisterProp(nameof(StreamResolution), () => resolution != StreamResolution);
            RegisterProp(nameof(SelectedFrameRate), () => frameRate != SelectedFrameRate);
            RegisterProp(nameof(IsConstantBitRate), () => constantBitRate != IsConstantBitRate);
            RegisterProp(nameof(BitRate), () => bitRate != BitRate);
            RegisterProp(nameof(GopSize), () => gopSize != GopSize);
            RegisterProp(nameof(Quality), () => quality != Quality);
        }
    }
}
