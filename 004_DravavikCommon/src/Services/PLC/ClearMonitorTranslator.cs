/*
 * Maps a PLC message whose operation type is ClearMonitor to a ClearMonitorCommand that carries
 * the parsed monitor number and the source message.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Contracts.PLC;
using Dravavik.Common.Models.PLC.Commands;

namespace Dravavik.Common.Services.PLC
{
    public class ClearMonitorTranslator : IMessageTranslator<ClearMonitorCommand>
    {
        private IResourceService _resourceService;

        public ClearMonitorTranslator(IResourceService resourceService)
        {
            _resourceService = resourceService;
        }

        public bool CanTranslate(PLCCommand message)
        {
            return message.PLCRequestData.OperationType == OperationType.ClearMonitor;
        }

        public ClearMonitorCommand Translate(PLCCommand message)
        {
            var monitorNum = message.GetParams("MonitorNumber")?.Value;
            // A missing MonitorNumber gives null, so TryParse fails and the method returns
            // default. Any integer is accepted, including zero and negative values.
            if (int.TryParse(monitorNum, out var monitorNumber))
            {
                return new ClearMonitorCommand
                {
                    MonitorNumber = monitorNumber,
                    PLCCommand = message
                };
            }
            return default;
        }
    }
}
