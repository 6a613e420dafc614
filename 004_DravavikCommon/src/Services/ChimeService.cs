/*
 * Plays sound files through a single queue. The constructor maps each file in Resources/Sounds
 * beside the entry assembly to a ChimeType by file name, then starts one background consumer that
 * plays queued paths one after another. Play queues a chime once, while PlayLoop keeps queuing it
 * until the caller cancels the returned token source.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Media;
using System.Reflection;
using Dravavik.Common.Contracts;
namespace Dravavik.Common.Services
{
    public class ChimeService : IChimeService
    {
        /// <summary>
        /// Filled only by LoadSoundFiles. Two files with the same name but different extensions
        /// make Add throw, which fails the constructor.
        /// </summary>
        private Dictionary<ChimeType, string> _chimeMap = [];
        public ChimeService() 
        { 
            LoadSoundFiles();
            StartListener();
        }
        SoundPlayer _player = new SoundPlayer();
        BlockingCollection<string> _chimeCommands = new BlockingCollection<string>();

        public void Play(ChimeType chimeType)
        {
            // A type with no matching sound file is ignored.
            if (_chimeMap.TryGetValue(chimeType, out var chime))
            {
                _chimeCommands.Add(chime); 
            }
        }

        /// <summary>
        /// The delay is in seconds, so the default of 5 queues the chime every 5000 ms. Returns
        /// null when the type has no sound file. After cancellation no new chime is queued, but
        /// chimes already queued still play.
        /// </summary>
        public CancellationTokenSource PlayLoop(ChimeType chimeType, int delay = 5) {
            if (_chimeMap.TryGetValue(chimeType, out var chime)) 
            {
                var cancellationTokenSource = new CancellationTokenSource();
                Task.Run(async () =>
                {
                    while (!cancellationTokenSource.Token.IsCancellationRequested)
                    {
                        _chimeCommands.Add(chime);
                        await Task.Delay(delay * 1000);
                    }
                }, cancellationTokenSource.Token);

                return cancellationTokenSource;
            }
            return null;
        }

        private void StartListener()
        {
            Task.Run(() =>
            {
                // Blocks until a chime is queued. PlaySync waits for each chime to finish before
                // the next queued one starts.
                foreach (var chime in _chimeCommands.GetConsumingEnumerable())
                {
                    // Setting SoundLocation and calling PlaySync load the file from that path each
                    // time.
                    _player.SoundLocation = chime;
                    _player.PlaySync();
                }
            });
        }
        private void LoadSoundFiles()
        {
            Assembly assembly = Assembly.GetEntryAssembly();
            string folder = Path.GetDirectoryName(assembly.Location) + "/Resources/Sounds";
            Directory.GetFiles(folder).ToList().ForEach(f =>
            {
                // Parsing ignores case and the extension, so the file name alone has to match an
                // enum member name.
                if (Enum.TryParse<ChimeType>(Path.GetFileNameWithoutExtension(f), true, out var chimeType))
                {
                    _chimeMap.Add(chimeType, f);
                }
            });
        }
    }
}
