/*
 * Names the user and priority level behind a PTZ stop, and the preset and tour selection requests
 * reuse it as their Priority.
 */
namespace Dravavik.Common.Models
{
    public class PTZStopRequestParam
    {
        public int PriorityLevel { get; set; }
        public string UserName { get; set; }
    }
}
