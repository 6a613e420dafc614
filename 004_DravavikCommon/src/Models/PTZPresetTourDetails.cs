/*
 * Describes a PTZ preset tour with its name, token, auto-start flag, recurring time, shortcut
 * number and the list of presets in it. Each preset carries its own Speed, stay time and home
 * flag. The flags and numbers are nullable, so a value that was never given stays null and is not
 * read as false or zero.
 */
using Dravavik.Common.Helpers;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dravavik.Common.Models
{
    public class PTZPresetTourDetails
    {
        public bool? AutoStart { get; set; }
        public string Name { get; set; }
        public List<Presets> Presets { get; set; }
        public int? RecurringTime { get; set; }
        public int? ShortcutNumber { get; set; }
        public string Token { get; set; }
    }

    public class Presets
    {
        public bool? IsHome { get; set; }
        public Speed Speed { get; set; }
        public string StayTime { get; set; }
        public string Token { get; set; }
    }
}
