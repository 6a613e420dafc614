using Dravavik.Common.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dravavik.Common.Models.PLC.Commands
{
    /// <summary>
    /// A raw keypad/controller command as it arrives over the web socket: the request data and the
    /// monitor numbers it controls ("ALL" when the request names no monitor).
    /// </summary>
    public class PLCCommand
    {
        public string ControlMonitorNumbers { get; set; }
        public PLCRequestData PLCRequestData { get; set; }

        /// <summary>
        /// The request parameter of that name, matched case-insensitively; null when absent.
        /// </summary>
        public CommandParam GetParams(string name)
        {
            return PLCRequestData?.CommandParams?.FirstOrDefault(v => name.EqualsIgnoreCase(v.Name));
        }
    }

    public class PLCRequestData
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public OperationType OperationType { get; set; }
        public List<CommandParam> CommandParams { get; set; }
    }

    public class CommandParam
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
