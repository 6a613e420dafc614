/*
 * Declares a single async call, with no arguments, that returns a list of internet gateway models.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dravavik.Common.Models.Configuration;

namespace Dravavik.Dashboard.Contracts;

public interface IInternetGatewayHealthService
{
    Task<List<InternetGatewayModel>> GetInternetGatewayHealth();
}
