using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Dravavik.Common.Contracts;

namespace Dravavik.Common.Services
{
    /// <summary>
    /// The preview image shown over a player's timeline: the recorded frame at the given time, read
    /// from the source's playback frame URL. A disabled or disposed service, a missing URL or an
    /// empty answer give null.
    /// </summary>
    public class TimeLineThumbnailService : ITimelineThumbnailService
    {
        private readonly IResourceService _resourceService;

        public TimeLineThumbnailService(IResourceService resourceService)
        {
            _resourceService = resourceService;
        }

        public bool IsDisabled { get; set; }
        public IntPtr SessionId { get; set; }
        public string PlaybackFrameUrl { get; set; }

        public async Task<BitmapImage> GetThumbnailImage(DateTime dateTime)
        {
            if (IsDisabled || string.IsNullOrWhiteSpace(PlaybackFrameUrl))
            {
                return null;
            }

            var frame = await _resourceService.GetPlaybackFrame(PlaybackFrameUrl, dateTime).ConfigureAwait(false);
            if (string.IsNullOrEmpty(frame) || IsDisabled)
            {
                return null;
            }

            var image = new BitmapImage();
            using (var stream = new MemoryStream(Convert.FromBase64String(frame)))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }

            // Frozen, so a binding on the UI thread may use an image made on a pool thread.
            image.Freeze();
            return image;
        }

        public void Dispose()
        {
            IsDisabled = true;
            PlaybackFrameUrl = null;
        }
    }
}
