namespace Dravavik.Common.Models.App.UserSettings
{
    /// <summary>
    /// The user's settings kept on the server, as one JSON bag. A record, so two bags with the same
    /// values are equal (RemoteSettings.Equals relies on that).
    /// </summary>
    public record SettingsBag
    {
        /// <summary>
        /// "server", "local" or the value of a time zone; null means server time.
        /// </summary>
        public string SelectedTimeZone { get; set; }
        public bool ResourceListInitialState { get; set; }
        public bool ShowPlaybackChannels { get; set; }
        public bool ShowAnalytics { get; set; }
        public bool ShowThumbnail { get; set; }
        public bool KeepVideoAspectRatio { get; set; }
        public bool VmdcMode { get; set; }
    }
}
