/*
 * Plays a chime once, or loops one and returns a CancellationTokenSource; the seconds parameter
 * defaults to 5.
 */
namespace Dravavik.Common.Contracts;

public interface IChimeService
{
    void Play(ChimeType chimeType);
    CancellationTokenSource PlayLoop(ChimeType chimeType, int seconds = 5);
}
