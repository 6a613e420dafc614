/*
 * Identifies a PTZ preset by name and token, with a shortcut number that is null when unset.
 */
using Dravavik.Common.Helpers;
using Newtonsoft.Json;

namespace Dravavik.Common.Models
{
    public class PresetDetails
    {
        public string PresetName { get; set; }
        public string PresetToken { get; set; }
        public int? ShortcutNumber { get; set; }
    }
}
