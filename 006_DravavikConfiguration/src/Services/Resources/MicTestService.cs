/*
 * Records audio through the Windows multimedia string interface into a wave file in the temp
 * folder and plays it back with a WPF MediaPlayer. The calls go StartRecording, then
 * StopRecording, which saves the file, then PlayRecording; OnMediaEnded fires when that playback
 * finishes.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media;

namespace Dravavik.Configuration.Services.Resources
{
    public class MicTestService
    {
        [DllImport("winmm.dll", EntryPoint = "mciSendStringA", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        private static extern int mciSendString(string lpstrCommand, string lpstrReturnString, int uReturnLength, int hwndCallback);

        public event Action OnMediaEnded;
        private readonly MediaPlayer _mediaPlayer = new MediaPlayer();
        /// <summary>
        /// The same path is used for saving a recording and for playing it back.
        /// </summary>
        private readonly string _location = Path.Combine(Path.GetTempPath(), "result.wav");

        public MicTestService()
        {
            _mediaPlayer.MediaEnded += _mediaPlayer_MediaEnded;
        }

        /// <summary>
        /// To start the audio recording
        /// </summary>
        public void StartRecording()
        {
            _mediaPlayer.Play();
            // Close releases the media the player opened, so a wave file opened by an earlier
            // PlayRecording is no longer held by the player when a new recording is saved to the
            // same path.
            _mediaPlayer.Close();

            // The alias recsound ties this device to the record command below and to the save and
            // close commands in StopRecording, which must use the same alias.
            mciSendString("open new Type waveaudio Alias recsound", "", 0, 0);
            mciSendString("record recsound", "", 0, 0);
        }

        private void _mediaPlayer_MediaEnded(object sender, EventArgs e)
        {
            OnMediaEnded?.Invoke();
        }

        public void PlayRecording()
        {
            _mediaPlayer.Open(new Uri(_location));
            _mediaPlayer.Play();
        }

        public void StopPlayer()
        {
            _mediaPlayer.Stop();
        }
        
        /// <summary>
        /// To stop the record action
        /// </summary>
        public void StopRecording()
        {
            //saving the audio file which was recording
            mciSendString("save recsound \"" + _location + "\"", "", 0, 0);

            //close the recording
            mciSendString("close recsound ", "", 0, 0);
        }

        public void SetVolume(double volume)
        {
            // MediaPlayer volume runs from 0 to 1.
            _mediaPlayer.Volume = volume;
        }
    }
}
