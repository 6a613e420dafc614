/*
 * Returns the current time in one of three ways, tried in order. Local time is used when there are
 * no local settings or the user chose local time. A specified zone is used when one is chosen and
 * found in the zone list. Otherwise the server's reported zone or its offset from UTC is used,
 * with local time as the last fallback.
 */
using System;
using System.Linq;
using Dravavik.Common.Contracts;

namespace Dravavik.Bootstrapper.Services
{
    /// <summary>
    /// The time shown by the shell clock, in the zone the date/time settings page chose: the local
    /// computer's, the server's (its offset from UTC as last reported), or a chosen zone.
    /// </summary>
    public class TimeService : ITimeService
    {
        private readonly IUserSettingsService _userSettingsService;

        public TimeService(IUserSettingsService userSettingsService)
        {
            _userSettingsService = userSettingsService;
        }

        public DateTime GetCurrentTime()
        {
            var settings = _userSettingsService.UserSettings;
            if (settings?.LocalSettings == null || _userSettingsService.UseLocalTime)
            {
                return DateTime.Now;
            }

            var utcNow = DateTime.UtcNow;
            if (settings.LocalSettings.IsSpecifyTimeZone)
            {
                var selected = settings.RemoteSettings?.Bag?.SelectedTimeZone;
                // The chosen zone id is matched against the zone list case-insensitively.
                var zone = settings.TimeZonesDetails?.FirstOrDefault(v => string.Equals(v.Value, selected, StringComparison.OrdinalIgnoreCase));
                if (zone != null)
                {
                    // The system zone is tried first; an unknown id falls back to the offset in
                    // minutes, so Offset 330 gives UTC plus 5h30.
                    return FromZone(zone.Value, utcNow) ?? utcNow.AddMinutes(zone.Offset);
                }
            }

            // Reached also when the chosen zone is missing from the list.
            var serverTime = settings.ServerTimeInfo;
            if (serverTime == null)
            {
                return DateTime.Now;
            }

            // The fallback offset is the server's reported local time minus its UTC time; for
            // example 10:00 and 08:00 give UTC plus 2h.
            return FromZone(serverTime.TimeZone, utcNow) ?? utcNow + (serverTime.LocalTime - serverTime.UtcTime);
        }

        private static DateTime? FromZone(string zoneId, DateTime utcNow)
        {
            try
            {
                // FindSystemTimeZoneById throws for an unknown id, and the catch turns that into
                // null.
                return string.IsNullOrWhiteSpace(zoneId) ? null : TimeZoneInfo.ConvertTimeFromUtc(utcNow, TimeZoneInfo.FindSystemTimeZoneById(zoneId));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
