/*
 * Returns WPF BitmapImage thumbnails for a moment in time; it is set up through a disable flag, an
 * IntPtr session id and a playback frame URL, and it is disposable.
 */
using System.Windows.Media.Imaging;

namespace Dravavik.Common.Contracts;

public interface ITimelineThumbnailService : IDisposable
{
    bool IsDisabled { get; set; }
    IntPtr SessionId { get; set; }
    string PlaybackFrameUrl { get; set; }
    Task<BitmapImage> GetThumbnailImage(DateTime dateTime);
}
