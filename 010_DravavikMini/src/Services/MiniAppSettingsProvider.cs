/*
 * Reads and writes the app's AppSettings as JSON in AppSettings.json under the process's current
 * working directory; LoadSettings must run before anything reads AppSettings, which otherwise
 * stays null.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Dravavik.Mini.Helpers;
using IAppSettingsProvider = Dravavik.Mini.Services.IAppSettingsProvider;


namespace Dravavik.Mini.Services
{
    public class MiniAppSettingsProvider : Services.IAppSettingsProvider
    {
        public AppSettings AppSettings { get; set; }

        public void LoadSettings()
        {
            string appSettingsPath = Directory.GetCurrentDirectory() + "\\AppSettings.json";

            try
            {
                // When the file is absent, or reading or parsing throws, AppSettings keeps its
                // previous value, which is null on a first load.
                if (File.Exists(appSettingsPath))
                {
                    AppSettings = JsonConvert.DeserializeObject<AppSettings>(File.ReadAllText(appSettingsPath));
                }
            }
            catch (Exception)
            {
            }
        }

        public void SaveSettings()
        {
            string appSettingsPath = Directory.GetCurrentDirectory() + "\\AppSettings.json";
            try
            {
                // The whole object is serialised, so a null AppSettings is written as the JSON
                // literal null; write failures are ignored.
                string json = JsonConvert.SerializeObject(AppSettings);
                File.WriteAllText(appSettingsPath, json);
            }
            catch (Exception)
            {
            }
        }
    }
}
