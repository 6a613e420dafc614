/*
 * Backs the date and time page, which offers three modes: server time, the local computer's time,
 * or a custom zone picked from a list. Init reads the mode from local settings, lets the remote
 * settings bag override it and mirrors the result back, then builds the labels and zone list and
 * snapshots the state into Cloned. The mode command and Reset restore the selected zone from that
 * snapshot. Save writes the mode as a bag string, and Equals relies on selectedTimeZoneChanged to
 * judge custom-zone edits.
 */
using Newtonsoft.Json;
using Dravavik.Common.Contracts;
using Prism.Commands;
using Prism.Events;
using Dravavik.Common.Models.App.UserSettings;
using Dravavik.Common.UI.Helpers;
using System.Globalization;

namespace Dravavik.Bootstrapper.ViewModels.UserSettings;

public class DateTimeSettingsVm : SettingsVmBase
{
    /// <summary>
    /// True only while custom mode is on and the chosen zone differs from the snapshot. It decides
    /// whether a custom zone selection counts as a change.
    /// </summary>
    private bool selectedTimeZoneChanged;

    private DelegateCommand<TimeZoneType?> _timeZoneSelectionCommand;
    private bool isLocal;
    /// <summary>
    /// Starts true, so a view model that is never initialised is in server mode.
    /// </summary>
    private bool isServer = true;
    private bool isSpecifyTimeZone;
    private List<TimeZoneDetails> timeZoneDetailsList;
    private TimeZoneDetails selectedTimeZone;

    public DateTimeSettingsVm()
    {
        SubscribeLocaleChange();
        Order = 5;
        Header = "date_and_time";
        IconKey = IconKeys.Clock;
        Help = "Configure the time zone used by the local client computer";
    }
        
    public string LocalTimeLabel { get; set; }

    public string ServerTimeLabel{ get; set; }

    public DelegateCommand<TimeZoneType?> TimeZoneSelectionCommand => _timeZoneSelectionCommand ?? (_timeZoneSelectionCommand = new DelegateCommand<TimeZoneType?>(ExecuteChangeTimeZoneCommand));
    
    /// <summary>
    /// A null selection is ignored. The three flags are set so that only the chosen one is true.
    /// The selected zone then goes back to the snapshot's zone, dropping any unsaved custom pick.
    /// Because custom mode is already set by then, the setter compares that zone with itself and
    /// clears selectedTimeZoneChanged when the snapshot has a zone.
    /// </summary>
    private void ExecuteChangeTimeZoneCommand(TimeZoneType? selection)
    {
        if (!selection.HasValue)
        {
            return;
        }
        IsLocal = selection == TimeZoneType.Local;
        IsServer = selection == TimeZoneType.Server;
        isSpecifyTimeZone = selection == TimeZoneType.Custom;
        RaisePropertyChanged(nameof(IsSpecifyTimeZone));
        if (Cloned is DateTimeSettingsVm dtm)
        {
            SelectedTimeZone = dtm.SelectedTimeZone;
        }
    }

    [JsonProperty]
    public bool IsLocal
    {
        get => isLocal;
        set
        {
            SetProperty(ref isLocal, value);
        }
    }

    [JsonProperty]
    public bool IsServer
    {
        get => isServer;
        set
        {
            SetProperty(ref isServer, value);
        }
    }

    [JsonProperty]
    public bool IsSpecifyTimeZone
    {
        get => isSpecifyTimeZone;
        set
        {
            SetProperty(ref isSpecifyTimeZone, value);
        }
    }

    /// <summary>
    /// Left out of serialization, so the snapshot copy carries no zone list.
    /// </summary>
    [JsonIgnore]
    public List<TimeZoneDetails> TimeZoneDetailsList
    {
        get => timeZoneDetailsList;
        set
        {
            SetProperty(ref timeZoneDetailsList, value);
        }
    }

    public TimeZoneDetails SelectedTimeZone
    {
        get => selectedTimeZone;
        set
        {
            SetProperty(ref selectedTimeZone, value);
            // The flag is recomputed only when a snapshot exists and the new value is not null;
            // assigning null leaves the flag as it was.
            if (Cloned is DateTimeSettingsVm dt && SelectedTimeZone != null)
            {
                selectedTimeZoneChanged = IsSpecifyTimeZone && !SelectedTimeZone.Equals(dt.SelectedTimeZone);
            }
        }
    }

    public override void Init(UserSettingsModel userSettings)
    {
        // A null argument returns before the snapshot, so Cloned keeps its earlier value.
        if (userSettings == null)
        {
            return;
        }

        if (userSettings.LocalSettings != null)
        {
            IsLocal = userSettings.LocalSettings.IsLocal;
            IsServer = userSettings.LocalSettings.IsServer;
            IsSpecifyTimeZone = userSettings.LocalSettings.IsSpecifyTimeZone;
        }

        // Only the first space-separated word of the display name is kept, e.g. "(UTC+01:00)
        // Amsterdam, Berlin" becomes "(UTC+01:00)".
        LocalTimeLabel = $"{_localeService.GetLocaleString("userDefineSelectedTimezoneLocalLabel")} {TimeZoneInfo.Local.DisplayName.Split(' ').First()}";
        RaisePropertyChanged(nameof(LocalTimeLabel));
        if (userSettings?.TimeZonesDetails?.Any() == true)
        {
            if (!string.IsNullOrWhiteSpace(userSettings?.ServerTimeInfo?.TimeZone))
            {
                var serverTz = userSettings.TimeZonesDetails.FirstOrDefault(r => string.Equals(r.Value, userSettings.ServerTimeInfo.TimeZone));
                // If no zone matches the server's value, serverTz is null and the label is just
                // the prefix followed by a space.
                ServerTimeLabel = $"{_localeService.GetLocaleString("userDefineSelectedTimezoneServerLabel")} {serverTz?.Name.Split(' ').First()}";
                RaisePropertyChanged(nameof(ServerTimeLabel));
            }
   
            if (TimeZoneDetailsList == null)
            {
                // Built once and sorted by Offset ascending; later Init calls keep this list.
                TimeZoneDetailsList = userSettings.TimeZonesDetails.OrderBy(x => x.Offset).ToList();
            }
            if (userSettings.RemoteSettings?.Bag != null)
            {
                // The remote bag overrides the local flags: null or "server" in any case means
                // server mode, "local" means local mode, and any other string is taken as a zone
                // Value.
                if (userSettings.RemoteSettings.Bag.SelectedTimeZone == null || 
                    string.Equals(userSettings.RemoteSettings.Bag.SelectedTimeZone, "server", StringComparison.OrdinalIgnoreCase))
                {
                    IsServer = true;
                    IsLocal= false;
                    IsSpecifyTimeZone = false;
                }
                else if (string.Equals(userSettings.RemoteSettings.Bag.SelectedTimeZone, "local", StringComparison.OrdinalIgnoreCase))
                {
                    IsLocal = true;
                    IsServer = false;
                    IsSpecifyTimeZone = false;
                }
                else
                {
                    IsSpecifyTimeZone = true;
                    IsLocal = false;
                    IsServer = false;
                    // The existing selection is kept when its Value already equals the bag string
                    // exactly. Otherwise the list is searched ignoring case, and a failed search
                    // leaves SelectedTimeZone null while custom mode stays on.
                    if (SelectedTimeZone == null ||
                        !string.Equals(selectedTimeZone.Value, userSettings.RemoteSettings.Bag.SelectedTimeZone))
                    {
                        SelectedTimeZone = TimeZoneDetailsList.FirstOrDefault(x =>
                            string.Equals(x.Value, userSettings.RemoteSettings.Bag.SelectedTimeZone,
                                StringComparison.OrdinalIgnoreCase));
                    }
                }
                if (userSettings.LocalSettings != null)
                {
                    userSettings.LocalSettings.IsServer = IsServer;
                    userSettings.LocalSettings.IsLocal = IsLocal;
                    userSettings.LocalSettings.IsSpecifyTimeZone = IsSpecifyTimeZone;
                }
            }
        }
        // Cleared before the snapshot so that the freshly loaded selection does not count as a
        // change.
        selectedTimeZoneChanged = false;
        
        UpdateClonedObject();
        // Drops cached time zone and culture data, so later reads such as TimeZoneInfo.Local
        // reflect the system's current settings; the local label above was built before this call.
        TimeZoneInfo.ClearCachedData();
        CultureInfo.CurrentCulture.ClearCachedData();
    }

    protected override void UpdateClonedObject()
    {
        Cloned = JsonConvert.DeserializeObject<DateTimeSettingsVm>(JsonConvert.SerializeObject(this));
    }

    public override void Save(IUserSettingsService userSettingsService)
    {
        // The local flags are written whenever LocalSettings exists, even when the bag is missing.
        if (userSettingsService?.UserSettings?.LocalSettings != null)
        {
            userSettingsService.UserSettings.LocalSettings.IsLocal = IsLocal;
            userSettingsService.UserSettings.LocalSettings.IsServer = IsServer;
            userSettingsService.UserSettings.LocalSettings.IsSpecifyTimeZone = IsSpecifyTimeZone;
        }
        
        if (userSettingsService?.UserSettings?.RemoteSettings?.Bag == null)
        {
            return;
        }
        
        if (IsServer)
        {
            userSettingsService.UserSettings.RemoteSettings.Bag.SelectedTimeZone = "server";
        }
        else if (IsLocal)
        {
            userSettingsService.UserSettings.RemoteSettings.Bag.SelectedTimeZone = "local";
        }
        else if (SelectedTimeZone != null)
        {
            userSettingsService.UserSettings.RemoteSettings.Bag.SelectedTimeZone =  SelectedTimeZone.Value;
        }
        else
        {
            // Custom mode without a selection falls back to the list entry matching the server's
            // zone, compared case-sensitively; if none matches, the bag keeps its current value.
            var selectedTz = timeZoneDetailsList?
                .FirstOrDefault(r => string.Equals(r.Value, userSettingsService.UserSettings.ServerTimeInfo?.TimeZone));
            userSettingsService.UserSettings.RemoteSettings.Bag.SelectedTimeZone =  selectedTz?.Value ?? userSettingsService.UserSettings.RemoteSettings.Bag.SelectedTimeZone;
        }
    }

    public override void Reset()
    {
        var cvm = Cloned as DateTimeSettingsVm;
        IsLocal = cvm.IsLocal;
        IsServer = cvm.IsServer;
        IsSpecifyTimeZone = cvm.IsSpecifyTimeZone;
        // Assigned after IsSpecifyTimeZone so the setter recomputes selectedTimeZoneChanged
        // against the snapshot, clearing it whenever the snapshot zone is not null.
        SelectedTimeZone = cvm.SelectedTimeZone;
        // By the INotifyPropertyChanged convention, an empty name tells bindings that every
        // property may have changed.
        RaisePropertyChanged(string.Empty);
    }

    public override bool IsDirtyVm()
    {
        return !Equals(Cloned as DateTimeSettingsVm);
    }
    
    /// <summary>
    /// A null snapshot counts as equal. When the local and server flags match, non-custom mode
    /// compares the custom flag, and custom mode relies on selectedTimeZoneChanged. Example: with a
    /// custom snapshot, picking a zone that is not Equal to the snapshot's zone sets the flag and
    /// makes the page dirty.
    /// </summary>
    public bool Equals(DateTimeSettingsVm other)
    {
        if (other == null)
        {
            return true;
        }
        if (IsLocal == other.IsLocal && IsServer == other.IsServer)
        {
            if (!IsSpecifyTimeZone)
            {
                return IsSpecifyTimeZone == other.IsSpecifyTimeZone;
            }
            return !selectedTimeZoneChanged;
        }
        return false;
    }
}
