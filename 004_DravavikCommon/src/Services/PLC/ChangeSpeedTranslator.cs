/*
 * Maps a PLC message whose operation type is ChangeSpeed to a ChangeSpeedCommand, parsing its text
 * parameters and keeping the source message in the result.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Contracts.PLC;
using Dravavik.Common.Models.PLC.Commands;

namespace Dravavik.Common.Services.PLC
{
    public class ChangeSpeedTranslator : IMessageTranslator<ChangeSpeedCommand>
    {
        private IResourceService _resourceService;
        public ChangeSpeedTranslator(IResourceService resourceService)
        {
            _resourceService = resourceService;
        }
        public bool CanTranslate(PLCCommand message)
        {
            return message.PLCRequestData.OperationType == OperationType.ChangeSpeed;
        }

        public ChangeSpeedCommand Translate(PLCCommand message)
        {
            var monitorNum = message.GetParams("MonitorNumber")?.Value;
            var layoutSlotNum = message.GetParams("LayoutItemNumber")?.Value;
            var speed = message.GetParams("Speed")?.Value;

            // Missing parameters give null, which TryParse rejects. With MonitorNumber "2",
            // LayoutItemNumber "0" and Speed "1.5" the method returns default, because the slot
            // must be at least 1; with "2", "3" and "1.5" it yields a command. Speed is parsed
            // with the current culture's decimal separator.
            if (int.TryParse(monitorNum, out var monitorNumber)
                && int.TryParse(layoutSlotNum, out var layoutSlotNumber)
                && layoutSlotNumber > 0
                && double.TryParse(speed, out var speedValue)
                )
            {
                return new ChangeSpeedCommand
                {
                    MonitorNumber = monitorNumber,
                    LayoutItemNumber = layoutSlotNumber,
                    Speed = speedValue,
                    PLCCommand = message
                };
            }
            return default;
        }
    }
}
