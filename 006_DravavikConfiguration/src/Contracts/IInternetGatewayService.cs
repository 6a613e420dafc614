/*
 * Declares internet gateway operations: listing gateways, reading and updating a gateway's
 * GatewaySetting, saving gateway data, and adding or deleting a gateway. RetrieveGatewaySettings
 * returns a nullable GatewaySetting that callers must check.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dravavik.Common.Models.Configuration;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Contracts;

public interface IInternetGatewayService
{
    Task<List<InternetGatewayModel>> GetInternetGateways();
    Task<GatewaySetting?> RetrieveGatewaySettings(Guid id);
    Task<bool> UpdateInternetGatewayRemoteSetting(Guid id, GatewaySetting model);
    Task<bool> SaveGatewayData(Guid id, GatewaySaveModel model);
    Task<AddResponseModel> AddInternetGateway(AddGatewaysModel model);
    Task<bool> DeleteGateway(Guid id);
}
