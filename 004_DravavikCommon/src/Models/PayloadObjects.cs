/*
 * Payloads that carry a session id and render themselves as JSON through ToString. Json.NET
 * serializes the runtime type, so the dewarp and heartbeat payloads include their own fields.
 */
using Newtonsoft.Json;
using Dravavik.Common.Models.Resources;

namespace Dravavik.Common.Models
{
    public class PayloadObject
    {
        public string SessionId { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    public class DewarpReqRespPayload : PayloadObject
    {
        public ViewType ViewType { get; set; }
        public ViewConfig[] ViewConfigs { get; set; }
    }

    public class HeartbeatPayload : PayloadObject
    {
        public string[] ActiveSessionIds { get; set; }
    }
}
