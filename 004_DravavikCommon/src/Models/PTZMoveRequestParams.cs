/*
 * Builds the body of a PTZ move request: the user and priority level behind it, a pan and tilt
 * speed on two axes, a zoom speed on one, and an optional timeout.
 */
using Newtonsoft.Json;

namespace Dravavik.Common.Models
{
    public class PTZMoveRequestParams
    {
        public Priority Priority { get; set; }
        public Speed Speed { get; set; }
        /// <summary>
        /// Left out of the JSON whenever it is null, whatever the serializer's own null setting
        /// says.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string TimeOut { get; set; }
    }

    public class Priority
    {
        public int PriorityLevel { get; set; }
        public string UserName { get; set; }
    }

    public class Speed
    {
        public PanTilt PanTilt { get; set; }
        public Zoom Zoom { get; set; }
    }

    public class PanTilt
    {
        public float X { get; set; }
        public float Y { get; set; }
    }

    public class Zoom
    {
        public float X { get; set; }
    }

}
