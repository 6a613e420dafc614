/*
 * Accepts one BaseCommand per call and returns nothing.
 */
using Dravavik.Common.Models.PLC.Commands;

namespace Dravavik.Common.Contracts.PLC
{
    public interface IPLCCommandHandler
    {       
        void HandlePlcCommand(BaseCommand command);
    }
}
