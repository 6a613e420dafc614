/*
 * Loads AppSettings.json from the current working directory. If the file is missing or loading
 * throws, it falls back to AppSettings.Default. It then fills in empty speed lists and publishes
 * the result. AppSettingsStream is a plain subject, so only subscribers present while LoadSettings
 * runs get the value; later readers use the AppSettings property.
 */
using Newtonsoft.Json;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;

namespace Dravavik.Common.Services
{
    public class AppSettingsProvider :  IAppSettingsProvider
    {
        public IObservable<AppSettings> AppSettingsStream => _appSettingsStream;
        public AppSettings AppSettings { get; private set; }

        private readonly Subject<AppSettings> _appSettingsStream = new Subject<AppSettings>();
        private readonly ISystemLogger _logger;

        private static readonly double[] FastSpeeds =
            { 2, 4, 8, 10, 30, 100, 300, 1000 };
        private static readonly double[] SlowSpeeds =
            { .1, .2, .4, .8 };

        public AppSettingsProvider(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.GetSystemLogger(Modules.ShellModule);
        }

        public void LoadSettings()
        {
            var file = Directory.GetCurrentDirectory() + "\\AppSettings.json";
            try
            {
                if (File.Exists(file))
                {
                    var json = File.ReadAllText(file);
                    AppSettings = JsonConvert.DeserializeObject<AppSettings>(json);
                    // A file holding JSON null deserializes to null, so validation throws. The
                    // catch then logs the error, and the defaults below are used.
                    ValidateSettings();
                    _appSettingsStream.OnNext(AppSettings);
                    return;
                }

                _logger.Error("AppSettings file not found...");
            }
            catch (Exception ex)
            {
                _logger.Error("Error occurred while loading AppSettings : " + ex.Message);
            }

            AppSettings = AppSettings.Default;
            ValidateSettings();
            _appSettingsStream.OnNext(AppSettings);
        }

        private void ValidateSettings()
        {
            ValidateSpeed();
        }

        private void ValidateSpeed()
        {
            // A null or empty list counts as missing: ?.Any() gives null for a null list and false
            // for an empty one, and both differ from true.
            if (AppSettings.FastSpeeds?.Any() != true)
            {
                AppSettings.FastSpeeds = FastSpeeds;
            }

            if (AppSettings.SlowSpeeds?.Any() != true)
            {
                AppSettings.SlowSpeeds = SlowSpeeds;
            }
        }
    }
}
