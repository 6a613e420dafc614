/*
 * Keeps application state in memory as a map of keys to JSON strings, loads it once from a state
 * file under the local application data folder, and writes it back in the background. Each save or
 * delete changes the dictionary under a lock and then pushes a signal into a subject. That subject
 * is sampled once per second on the default scheduler, so a burst of changes leads to at most one
 * file write per second, holding the latest state. On disk the entry list is JSON,
 * gzip-compressed, protected with DPAPI for the current Windows user and Base64-encoded, and
 * loading undoes these steps in reverse order.
 */
using Newtonsoft.Json;
using Prism.Events;
using System.Configuration;
using System.IO;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Security.Cryptography;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;

namespace Dravavik.Common.Services
{
    public class CacheService : ICacheService
    {
        private const string StateFileKey = "StateFile";
        private readonly string _cacheLoc = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/Dravavik";
        /// <summary>
        /// Built in the constructor from the cache folder and the "StateFile" app setting.
        /// </summary>
        private readonly string _stateFileLoc;      
        private readonly Subject<object> _saveRequestStream = new();
        /// <summary>
        /// Keys are stored lowercased. LoadState replaces the whole dictionary with the one read
        /// from the file.
        /// </summary>
        private Dictionary<string, AppState> _settings = [];
        /// <summary>
        /// Guards every read and write of _settings, including the snapshot taken by PersistToFile
        /// on a pool thread.
        /// </summary>
        private readonly object _settingsLock = new();
        public CacheService() 
        {
            _stateFileLoc = _cacheLoc + "\\" + ConfigurationManager.AppSettings.Get(StateFileKey);
            LoadState();
            SubscribeSaveRequests();
        }

        private void SubscribeSaveRequests()
        {
            // Sample passes on only the latest signal in each one-second window and skips windows
            // with none. For example, three SaveState calls within the same second cause one
            // PersistToFile.
            _saveRequestStream.ObserveOn(Scheduler.Default).
                Sample(TimeSpan.FromSeconds(1)).Subscribe(_ => PersistToFile());
        }

        public T GetState<T>(string key,bool userSpecific = false)
        {
            // For key "Layout", user "user1" and server "srv1", a user-specific lookup uses
            // "layout_user1_srv1" and a plain one uses "layout". Both sides are lowercased, so
            // keys match without regard to case.
            string stateKey = userSpecific ? $"{key}_{GlobalState.LoggedInUser}_{GlobalState.LoggedInServer}".ToLowerInvariant() : key.ToLowerInvariant();
            lock (_settingsLock)
            {
                if(_settings.TryGetValue(stateKey, out var state))
                {
                    // The stored string is deserialized on every call, so each caller gets its own
                    // object. A missing key falls through to default(T), for example null or 0.
                    return JsonConvert.DeserializeObject<T>(state.SerializedContent);
                }
            }
            return default(T);
        }

        public void SaveState<T>(string key, T value, bool userSpecific = false)
        {
            var saveKey = userSpecific ? $"{key}_{GlobalState.LoggedInUser}_{GlobalState.LoggedInServer}".ToLowerInvariant() : key.ToLowerInvariant();
            string serializedValue = JsonConvert.SerializeObject(value);
            lock (_settingsLock)
            {
                if (_settings.TryGetValue(saveKey,out var state))
                {
                    // An existing entry only gets new content. Its Server, UserId and
                    // LastUpdatedAt stay as they were when it was first added.
                    state.SerializedContent = serializedValue;
                }
                else
                {
                    // New entries record the current user and server even when the key is not
                    // user-specific.
                    _settings.Add(saveKey, new AppState() { Key = saveKey, Server= GlobalState.LoggedInServer, UserId = GlobalState.LoggedInUser, SerializedContent = serializedValue, LastUpdatedAt = DateTime.Now ,LastUpdatedBy=""});
                }
            }
            // The signal is raised outside the lock and its value is ignored. It only schedules a
            // sampled write.
            _saveRequestStream.OnNext(null);
        }
        public void DeleteState<T>(string key, bool userSpecific = false)
        {
            var saveKey = userSpecific ? $"{key}_{GlobalState.LoggedInUser}_{GlobalState.LoggedInServer}".ToLowerInvariant() : key.ToLowerInvariant();
            lock (_settingsLock)
            {
                if (_settings.ContainsKey(saveKey)) 
                {
                    _settings.Remove(saveKey);
                }
            }
            // A write is scheduled even when the key was not present.
            _saveRequestStream.OnNext(null);
        }

        private void LoadState()
        {
            if (File.Exists(_stateFileLoc))
            {
                try
                {
                    var content = File.ReadAllText(_stateFileLoc);
                    // An empty or whitespace file leaves the dictionary empty and is not renamed.
                    if (string.IsNullOrWhiteSpace(content))
                        return;
                    // Reverses PersistToFile: Base64 and DPAPI first, then gunzip, then JSON.
                    var settings = JsonConvert.DeserializeObject<List<AppState>>(Decompress(Decrypt(content)));
                    _settings = settings.ToDictionary(k => k.Key, v => v);
                }
                catch (Exception)
                {
                    // Any failure here, such as bad Base64, data protected for another user, a
                    // corrupt gzip or JSON payload, or duplicate keys rejected by ToDictionary,
                    // renames the file to a timestamped .dat in the cache folder. The old data is
                    // kept and the next write creates a fresh file.
                    File.Move(_stateFileLoc, $"{_cacheLoc}/state_{DateTime.Now.ToString("dd_MM_yyyy_HH_mm_ss")}.dat");
                }
            }
        }
        private void PersistToFile()
        {
            try
            {
                string serializedState;
                lock (_settingsLock)
                {
                    // Only the JSON snapshot is taken under the lock. Compression, encryption and
                    // file I/O run outside it.
                    serializedState = JsonConvert.SerializeObject(_settings.Values.ToList());
                }
                string fileContent = Encrypt(Compress(serializedState));
                // The folder may not exist on first run. CreateDirectory does nothing if it does.
                Directory.CreateDirectory(_cacheLoc);
                File.WriteAllText(_stateFileLoc, fileContent);
            }
            catch (Exception)
            {
                // A failed write is skipped; the next save request writes the full state again.
            }
        }

        private byte[] Compress(string content)
        {
            var data = System.Text.Encoding.UTF8.GetBytes(content);
            using(MemoryStream ms = new MemoryStream())
            {
                // The gzip stream must be disposed before ms.ToArray so that its final block and
                // footer are written to the buffer.
                using (var gzipStream = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Compress))
                {
                    gzipStream.Write(data); 
                }
                return ms.ToArray();
            }
        }

        private string Decompress(byte[] payload)
        {
            using (var ms = new MemoryStream(payload))
            {
                using (var gzipStream = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Decompress))
                {
                    using(var responseStream = new MemoryStream())
                    {
                        gzipStream.CopyTo(responseStream);
                        var data = responseStream.ToArray();
                        return System.Text.Encoding.UTF8.GetString(data);
                    }
                }
            }
        }


        private string Encrypt(byte[] data)
        {
            // CurrentUser scope means only the same Windows user account can unprotect the file.
            return Convert.ToBase64String(ProtectedData.Protect(data,null, DataProtectionScope.CurrentUser)); ;           
        }
        private byte[] Decrypt(string data)
        {
            return ProtectedData.Unprotect(Convert.FromBase64String(data), null, DataProtectionScope.CurrentUser);
        }

        
    }
}
