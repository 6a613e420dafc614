/*
 * Supplies translated UI strings, the list of available languages and two change notifications. On
 * construction it reads every file in the Resources folder under the working directory into a
 * code-to-path map and loads the English file as a fallback table. It then restores the last
 * chosen code from the cache service and loads that file as the active table. GetLocaleString
 * looks in the active table and then in the English one, and a map of lower-case event display
 * texts resolves to translations that are built on demand and cleared on each language switch.
 * NotificationChannel fires after each successful switch, while CultureInfoStream republishes a
 * culture with the user's regional date and time patterns whenever Windows reports a locale
 * preference change.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml;
using Dravavik.Common.Contracts;

namespace Dravavik.Common.Services
{
    /// <summary>
    /// Besides the string tables, the instance holds two Rx subjects; both are exposed only as
    /// IObservable, so outside code can subscribe but cannot push values into them.
    /// </summary>
    public class LocaleService : ILocaleService
    {
        /// <summary>
        /// Stores the chosen code under the key CurrentLocale, with the same false argument on read
        /// and write, so a switch made through LoadLocale is what the next construction restores.
        /// </summary>
        private ICacheService _cacheService;

        /// <summary>
        /// The Windows API writes the requested locale field into the buffer as UTF-16 text, hence
        /// CharSet.Unicode. It returns the number of characters written, including the terminator,
        /// or 0 on failure, and SetLastError keeps the error code for Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int GetLocaleInfoEx(string lpLocaleName, LCTYPE LCType, StringBuilder lpLCData, int cchData);

        /// <summary>
        /// Emits true after each successful ProcessNewLocale, once the new active table is in
        /// place; as a plain Subject it gives late subscribers nothing until the next switch.
        /// </summary>
        private Subject<bool> _notificationStream = new();
        /// <summary>
        /// Active-language table, replaced as a whole on each switch; it stays empty if the first
        /// code never matches a file.
        /// </summary>
        private Dictionary<string, string> _localeDic = new();
        /// <summary>
        /// English fallback table, filled by LoadLocaleFiles and not replaced afterwards.
        /// </summary>
        private Dictionary<string, string> _engLocaleDic = new();
        /// <summary>
        /// Used when the cache holds no code or only whitespace.
        /// </summary>
        private string _defaultLocaleKey = "en";
        /// <summary>
        /// Keys are lower-case, trimmed display texts, matching how GetLocaleStringByDisplayText
        /// normalizes its input; each value builds its translation on first read.
        /// </summary>
        private Dictionary<string, LanguageValue> _displayTextMap = new();

        /// <summary>
        /// BehaviorSubject replays the latest culture to each new subscriber, starting with the
        /// culture current at construction, so every subscriber gets a value at once.
        /// </summary>
        private BehaviorSubject<CultureInfo> _cultureInfoStream = new BehaviorSubject<CultureInfo>(CultureInfo.CurrentCulture);

        /// <summary>
        /// Order matters: LoadLocaleFiles must run before the cache read and ProcessNewLocale,
        /// because ProcessNewLocale checks codes against LocaleList. LoadDisplayLangMap can run
        /// before _cacheService is assigned because its seeds only run when a value is first read.
        /// </summary>
        public LocaleService(ICacheService cacheService)
        {
            LoadDisplayLangMap();
            SubscribeCultureChange();

            _cacheService = cacheService;
            NotificationChannel = _notificationStream;
            LoadLocaleFiles();
            CurrentLocale = _cacheService.GetState<string>("CurrentLocale", false);

            // CurrentLocale not set in cache
            if (string.IsNullOrWhiteSpace(CurrentLocale))
            {
                CurrentLocale = _defaultLocaleKey;
            }

            // The cached code becomes CurrentLocale before it is checked. If no file matches it,
            // ProcessNewLocale does nothing: CurrentLocale keeps the unmatched code, the active
            // table stays empty and every lookup falls back to English.
            ProcessNewLocale(CurrentLocale);
        }

        void SubscribeCultureChange()
        {
            SystemEvents.TimeChanged += SystemEvents_TimeChanged;
            SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;
        }

        void SystemEvents_TimeChanged(object? sender, EventArgs e)
        {
            // After a clock or time-zone change, cached time-zone data and the current culture's
            // cached data are dropped, so later conversions and formatting read the new settings.
            TimeZoneInfo.ClearCachedData();
            CultureInfo.CurrentCulture.ClearCachedData();
        }

        void SystemEvents_UserPreferenceChanged(object? sender, UserPreferenceChangedEventArgs e)
        {
            // Only locale changes lead to a new culture; other preference categories are ignored.
            if (e.Category == UserPreferenceCategory.Locale)
            {
                // Each buffer has capacity 500, and the same count is passed as cchData, so each
                // call may return at most 500 characters including the terminator.
                StringBuilder shortDateSb = new StringBuilder(500);
                StringBuilder shortTimeSb = new StringBuilder(500);
                StringBuilder longTimeSb = new StringBuilder(500);

                // The format is read from the user default locale (a null locale name), so the
                // published patterns follow the user's regional settings.
                GetLocaleInfoEx(null, LCTYPE.LOCALE_SSHORTDATE, shortDateSb, 500);
                GetLocaleInfoEx(null, LCTYPE.LOCALE_SSHORTTIME, shortTimeSb, 500);
                GetLocaleInfoEx(null, LCTYPE.LOCALE_STIMEFORMAT, longTimeSb, 500);

                // A culture is published only when all three reads returned text; if any read came
                // back empty, subscribers keep the previous culture.
                if (shortDateSb.Length > 0 && shortTimeSb.Length > 0 && longTimeSb.Length > 0)
                {
                    // The new culture takes the name of the UI culture of whichever thread raises
                    // the event. Its format is a fresh DateTimeFormatInfo holding the three user
                    // patterns, so every other date setting, such as month names and the long date
                    // pattern, takes the invariant defaults of a new DateTimeFormatInfo.
                    CultureInfo custom = new CultureInfo(Thread.CurrentThread.CurrentUICulture.Name)
                    {
                        DateTimeFormat = new DateTimeFormatInfo
                        {
                            ShortDatePattern = shortDateSb.ToString(),
                            ShortTimePattern = shortTimeSb.ToString(),
                            LongTimePattern = longTimeSb.ToString(),
                        },
                    };

                    // Subject observers run synchronously inside OnNext, so subscribers execute on
                    // the thread that raised the event.
                    _cultureInfoStream.OnNext(custom);
                }
            }
        }

        /// <summary>
        /// Returns the string corresponding to the Key that is passed in. If one is not found, it returns English.
        /// </summary>
        public string? GetLocaleString(string key)
        {
            string localStr;
            // Ids are matched case-sensitively as written in the XML. For example, when the active
            // table lacks "Bookmark" but the English one has it, the English text is returned;
            // when neither table has the id, the result is null.
            if (_localeDic.TryGetValue(key, out localStr))
            {
                return localStr;
            }
            else
            {
                string engStr;
                _engLocaleDic.TryGetValue(key, out engStr);
                return engStr;        // return string or null if key pair value does not exist
            }
        }

        /// <summary>
        /// Finds all the available locale files and populates LocaleList. Called from the constructor.
        /// </summary>
        private void LoadLocaleFiles()
        {
            LocaleList = new Dictionary<string, string>();
            // Native names for language codes, fixed in code and independent of the Resources
            // folder, so a code listed here may have no file and a file may have no entry here.
            LocaleStrings = new Dictionary<string, string> {
                {"ar", "العربية" },
                {"bg", "български" },
                {"de", "Deutsch" },
                {"el", "Ελληνικά" },
                {"en", "English" },
                {"es", "español" },
                {"fr", "français" },
                {"he", "עברית" },
                {"it", "italiano" },
                {"ja", "日本語" },
                {"ko", "한국어" },
                {"pt", "português" },
                {"ru", "русский" },
                {"th", "ไทย" },
                {"tr", "Türkçe" },
            };

            // Every file in Resources under the process's current working directory is taken,
            // whatever its extension, and keyed by its name without extension; for example,
            // Resources\fr.xml becomes key fr with its full path as the value. Two files sharing a
            // base name, such as fr.xml and fr.bak, make Add throw a duplicate-key exception, and
            // a missing folder makes GetFiles throw.
            Directory.GetFiles(Directory.GetCurrentDirectory() + @"\Resources").ToList().ForEach(v =>
            {
                LocaleList.Add(Path.GetFileNameWithoutExtension(v), v);     // add all locale to LocaleList
            });
            // English is loaded at once as the fallback table; the indexer throws
            // KeyNotFoundException if no file named en exists, which makes the constructor fail.
            _engLocaleDic = LoadStringsFromXml(LocaleList["en"]);
        }

        /// <summary>
        /// Finds and loads strings from the given xml file name and path. Must have "string" elements with an "id" attribute.
        /// </summary>
        private Dictionary<string, string> LoadStringsFromXml(string fileName)
        {
            XmlDocument xml = new XmlDocument();
            Dictionary<string, string> dic = new Dictionary<string, string>();

            xml.Load(fileName);
            // The XPath is relative to the document node, so only string elements directly under a
            // root element named language are read; any other root yields an empty table.
            foreach (XmlNode node in xml.SelectNodes("language/string"))
            {
                // Each string element needs an id attribute, otherwise the indexer returns null
                // and .Value throws. With duplicate ids, TryAdd keeps the first and ignores the
                // rest, and InnerText joins all text beneath the element with markup removed.
                dic.TryAdd(node.Attributes["id"].Value, node.InnerText);
            }

            return dic;
        }

        /// <summary>
        /// The code is saved before it is checked, so an unknown code is still persisted and
        /// restored by the next construction, while the running instance keeps its current
        /// language.
        /// </summary>
        public void LoadLocale(string key)
        {
            _cacheService.SaveState("CurrentLocale", key, false);

            ProcessNewLocale(key);
        }

        /// <summary>
        /// Unknown codes are ignored: no state changes and no notification is sent.
        /// </summary>
        private void ProcessNewLocale(string key)
        {
            if (LocaleList.ContainsKey(key))
            {
                CurrentLocale = key;
                // Cached display texts are cleared first, so their next read re-seeds from the
                // table loaded on the following line.
                ResetDisplayTextMap();
                _localeDic = LoadStringsFromXml(LocaleList[key]);
                // Fires only after _localeDic holds the new table, so subscribers that re-read
                // strings in their handler get the new language.
                _notificationStream.OnNext(true);
            }
        }

        private void ResetDisplayTextMap()
        {
            foreach (var o in _displayTextMap)
            {
                // Setting null makes Value call its seed again on the next read; the seeds
                // themselves stay in place.
                o.Value.Value = null;
            }
        }

        /// <summary>
        /// Keys must be lower-case and without outer spaces, because lookups normalize incoming
        /// text that way, and a duplicate key makes Add throw inside the constructor. Each seed is
        /// a closure over this instance and reads whichever table is active when Value is read.
        /// </summary>
        private void LoadDisplayLangMap()
        {
            // Single-id seeds turn a missing id into an empty string, which LanguageValue treats
            // as not yet built, so such a seed runs again on every read.
            _displayTextMap.Add("archiver communication failure", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("archiving_connection_lost_title") ?? ""; }) });
            _displayTextMap.Add("audio level detection", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("_audio_level_detection_") ?? ""; }) });
            _displayTextMap.Add("bookmark", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("Bookmark") ?? ""; }) });
            // Two-part seeds join a prefix and a term. String concatenation treats null as empty,
            // so if both ids are missing the result is " - ", which is not whitespace and
            // therefore stays cached until the next language switch.
            _displayTextMap.Add("camera analytics - asset removed", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("native_camera_analytics") + " - " + GetLocaleString("removedassetprotection"); }) });
            _displayTextMap.Add("camera analytics - color cast detection", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("native_camera_analytics") + " - " + GetLocaleString("_NCA_Color_Cast_Detection_"); }) });
            _displayTextMap.Add("camera analytics - crowding", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("native_camera_analytics") + " - " + GetLocaleString("_NCA_Crowd_Action_"); }) });
            _displayTextMap.Add("camera analytics - density detection", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("native_camera_analytics") + " - " + GetLocaleString("_NCA_Density_Detection_"); }) });
            _displayTextMap.Add("camera analytics - face detection", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("native_camera_analytics") + " - " + GetLocaleString("_NCA_Face_Detection_"); }) });
            _displayTextMap.Add("camera analytics - intrusion", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("native_camera_analytics") + " - " + GetLocaleString("_intrusion_"); }) });
            _displayTextMap.Add("camera analytics - line crossing", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("native_camera_analytics") + " - " + GetLocaleString("_lineCrossing_"); }) });
            _displayTextMap.Add("camera analytics - loitering", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("native_camera_analytics") + " - " + GetLocaleString("_NCA_Loitering_Detection_"); }) });
            _displayTextMap.Add("camera analytics - people counting", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("native_camera_analytics") + " - " + GetLocaleString("_NCA_People_Counting_"); }) });
            _displayTextMap.Add("camera analytics - people detection", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("native_camera_analytics") + " - " + GetLocaleString("_NCA_People_Detection_"); }) });
            _displayTextMap.Add("camera analytics - rapid motion detection", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("native_camera_analytics") + " - " + GetLocaleString("_NCA_Fast_Moving_"); }) });
            _displayTextMap.Add("camera analytics - suspicious object", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("native_camera_analytics") + " - " + GetLocaleString("_NCA_Object_Abandoned_"); }) });
            _displayTextMap.Add("camera analytics - suspicious sound", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("native_camera_analytics") + " - " + GetLocaleString("_NCA_Abnormal_Sound_"); }) });
            _displayTextMap.Add("camera connection lost", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("_camera_connection_") ?? ""; }) });
            _displayTextMap.Add("digital input", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("_sensor_") ?? ""; }) });
            _displayTextMap.Add("directional motion", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("_directionalMotion_") ?? ""; }) });
            _displayTextMap.Add("double line crossing", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("_doubleLineCrossing_") ?? ""; }) });
            _displayTextMap.Add("duress detection", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("_duressDetection_") ?? ""; }) });
            _displayTextMap.Add("external events", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("externalEvents") ?? ""; }) });
            _displayTextMap.Add("fall detection", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("_fallDetection_") ?? ""; }) });
            _displayTextMap.Add("illegal parking", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("_illegalParking_") ?? ""; }) });
            _displayTextMap.Add("lpr partner event", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("lpr_partner_event") ?? ""; }) });
            _displayTextMap.Add("lpr event", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("lpr_event") ?? ""; }) });
            _displayTextMap.Add("motion detection", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("_motion_detection_") ?? ""; }) });
            _displayTextMap.Add("no mask alarm", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("_noMaskAlarm_") ?? ""; }) });
            _displayTextMap.Add("nvr connection lost", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("_nvr_connection_lost_") ?? ""; }) });
            _displayTextMap.Add("nas communication failure", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("_nvr_mapped_drive_communication_failure_") ?? ""; }) });
            _displayTextMap.Add("open alarm count", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("open_alarm_count") ?? ""; }) });
            _displayTextMap.Add("operational database status", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("oprational_database_status") ?? ""; }) });
            _displayTextMap.Add("partner event listener disconnected", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("partner_event_listener_connected") ?? ""; }) });
            _displayTextMap.Add("recording problem", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("recording_problem") ?? ""; }) });
            _displayTextMap.Add("relay", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("_relay_") ?? ""; }) });
            _displayTextMap.Add("section alarm", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("_sectionAlarm_") ?? ""; }) });
            _displayTextMap.Add("server analytics - asset removed", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("server_analytics") + " - " + GetLocaleString("_NCA_Object_Lost_"); }) });
            _displayTextMap.Add("server analytics - crowding", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("server_analytics") + " - " + GetLocaleString("_NCA_Crowd_Action_"); }) });
            _displayTextMap.Add("server analytics - intrusion", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("server_analytics") + " - " + GetLocaleString("_intrusion_"); }) });
            _displayTextMap.Add("server analytics - loitering", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("server_analytics") + " - " + GetLocaleString("_NCA_Loitering_Detection_"); }) });
            _displayTextMap.Add("server analytics - object lighting", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("server_analytics") + " - " + GetLocaleString("objectlighting"); }) });
            _displayTextMap.Add("server analytics - people grouping", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("server_analytics") + " - " + GetLocaleString("groupedpeople"); }) });
            _displayTextMap.Add("server analytics - person line cross", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("server_analytics") + " - " + GetLocaleString("linecrossingperson"); }) });
            _displayTextMap.Add("server analytics - person moving", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("server_analytics") + " - " + GetLocaleString("movingperson"); }) });
            _displayTextMap.Add("server analytics - person tailgating", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("server_analytics") + " - " + GetLocaleString("tailgatingperson"); }) });
            _displayTextMap.Add("server analytics - suspicious object", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("server_analytics") + " - " + GetLocaleString("_NCA_Object_Abandoned_"); }) });
            _displayTextMap.Add("server analytics - tamper image too bright", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("server_analytics") + " - " + GetLocaleString("_imageTooBright_"); }) });
            _displayTextMap.Add("server analytics - tamper scene changed", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("server_analytics") + " - " + GetLocaleString("_tamper_detection_"); }) });
            _displayTextMap.Add("server analytics - traffic congestion", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("server_analytics") + " - " + GetLocaleString("trafficcongestion"); }) });
            _displayTextMap.Add("server analytics - traffic congestion end", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("server_analytics") + " - " + GetLocaleString("trafficcongestionend"); }) });
            _displayTextMap.Add("server analytics - vehicle line cross", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("server_analytics") + " - " + GetLocaleString("linecrossingvehicle"); }) });
            _displayTextMap.Add("server analytics - vehicle moving", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("server_analytics") + " - " + GetLocaleString("vehiclemotion"); }) });
            _displayTextMap.Add("server analytics - vehicle stopped", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("server_analytics") + " - " + GetLocaleString("stoppedvehicle"); }) });
            _displayTextMap.Add("server analytics - vehicle tailgating", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("server_analytics") + " - " + GetLocaleString("tailgatingvehicle"); }) });
            _displayTextMap.Add("tamper image too blurry", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("_imageTooBlurry_") ?? ""; }) });
            _displayTextMap.Add("tamper image too bright", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("_imageTooBright_") ?? ""; }) });
            _displayTextMap.Add("tamper image too dark", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("_imageTooDark_") ?? ""; }) });
            _displayTextMap.Add("tamper scene change", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("_tamper_detection_") ?? ""; }) });
            _displayTextMap.Add("temperature alarm", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("_temperatureAlarm_") ?? ""; }) });
            _displayTextMap.Add("temperature difference alarm", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("_temperatureDifferenceAlarm_") ?? ""; }) });
            _displayTextMap.Add("temperature warning", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("_temperatureWarning_") ?? ""; }) });
            _displayTextMap.Add("temperature difference warning", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("_temperatureDifferenceWarning_") ?? ""; }) });
            _displayTextMap.Add("upp date expiration", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("uppEvent") ?? ""; }) });
            _displayTextMap.Add("vax partner event", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("vax_partner_event") ?? ""; }) });
            _displayTextMap.Add("vax event", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("vax_event") ?? ""; }) });
            _displayTextMap.Add("vehicle detection", new LanguageValue { Seed = new Func<string>(() => { return GetLocaleString("_vehicleDetection_") ?? ""; }) });
        }

        /// <summary>
        /// Input is normalized with Trim and ToLowerInvariant; for example, " Bookmark " becomes
        /// "bookmark", hits the map and returns the translation of the Bookmark id. On a miss, the
        /// normalized text is tried as an id in both tables, and if that also fails the caller's
        /// original, untrimmed text is returned. A null argument throws at Trim.
        /// </summary>
        public string GetLocaleStringByDisplayText(string displayText)
        {
            if (_displayTextMap.TryGetValue(displayText.Trim().ToLowerInvariant(), out LanguageValue value))
            {
                return value.Value;
            }

            return GetLocaleString(displayText.Trim().ToLowerInvariant()) ?? displayText;
        }

        /// <summary>
        /// Assigned only in the constructor and in ProcessNewLocale.
        /// </summary>
        public string CurrentLocale { get; private set; }
        /// <summary>
        /// Maps each code to a full file path; it is built only in LoadLocaleFiles, so files added
        /// to Resources later are not seen.
        /// </summary>
        public Dictionary<string, string> LocaleList { get; private set; }
        public Dictionary<string, string> LocaleStrings { get; private set; }
        /// <summary>
        /// The same object as _notificationStream, typed as IObservable so callers can only
        /// subscribe.
        /// </summary>
        public IObservable<bool> NotificationChannel { get; }
        public IObservable<CultureInfo> CultureInfoStream => _cultureInfoStream;

        /// <summary>
        /// Caches one translated text and rebuilds it through Seed whenever the cache is null,
        /// empty or whitespace; the setter lets ResetDisplayTextMap force a rebuild. Reading Value
        /// before Seed is assigned throws NullReferenceException.
        /// </summary>
        private class LanguageValue
        {
            private string _value;
            public string Value
            {
                get
                {
                    if (string.IsNullOrWhiteSpace(_value))
                    {
                        _value = Seed();
                    }

                    return _value;
                }

                set
                {
                    _value = value;
                }
            }

            public Func<string> Seed { get; set; }
        }
    }
}
