/*
 * Declares gateway operations: creating a gateway, or a device under a server id, each returning a
 * CreateServerRespModel; updating a gateway or its credentials; and deleting a gateway by Guid.
 */
using System;
using System.Threading.Tasks;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Configuration;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Contracts
{
    public interface IGatewayService
    {
        Task<CreateServerRespModel> CreateGateway(CreateGatewayModel gatewayModel);
        Task<bool> UpdateGateway(GatewayModel gatewayModel);
        Task<bool> UpdateGatewayCredential(Guid gatewayId, GatewayDeviceCred credentials);
        Task<CreateServerRespModel> CreateGatewayDevcie(Guid serverId, GatewayDeviceModel gatewayDevModel);
        Task<bool> DeleteGateway(Guid gatewayId);
    }
}
