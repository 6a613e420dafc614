/*
 * Requests an operation, given as a string, on the tour named by TourToken, using the same
 * priority fields a stop request uses.
 */
namespace Dravavik.Common.Models
{
    public class SelectPresetTourRequestParams
    {
        public string PresetTourOperation { get; set; }
        public PTZStopRequestParam Priority { get; set; }
        public string TourToken { get; set; }
    }
}
