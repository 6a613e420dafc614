/*
 * Declares relay output operations on a resource Guid: reading options, which may be null, and
 * settings; patching the output state or the resource model; and putting new settings. Each write
 * returns a bool.
 */
using System;
using System.Threading.Tasks;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Contracts
{
    public interface IRelayOutputService
    {
        Task<RelayOutputOptionsModel?> GetRelayOutputOptions(Guid id);
        Task<RelayOutputSettingModel> GetRelayOutputSettings(Guid id);
        Task<bool> PatchRelayOutputState(Guid id, RelayOutputStateModel stateModel);
        Task<bool> PatchResourceModel(Guid id,ResourcePayloadModel resourceModel);
        Task<bool> PutRelayOutputSettings(Guid id, RelayOutputSettingPayload relayOutputSettingPayload);
    }
}
