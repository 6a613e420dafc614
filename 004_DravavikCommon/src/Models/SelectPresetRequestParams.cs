/*
 * Selects a preset by its token, and Priority reuses the stop request's user and level fields.
 */
namespace Dravavik.Common.Models
{
    public class SelectPresetRequestParams
    {
        public string PresetToken { get; set; }
        public PTZStopRequestParam Priority { get; set; }
    }
}
