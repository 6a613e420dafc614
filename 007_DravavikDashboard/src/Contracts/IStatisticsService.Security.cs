/*
 * Declares two separate async contracts that each take a string ID: one returns security health
 * devices, and the other returns user accounts.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dravavik.Common.Models.App;
using Dravavik.Dashboard.Models;

namespace Dravavik.Dashboard.Contracts
{
    public interface ISecurityHealthDeviceService
    {
        Task<List<SecurityHealthDevices>> GetHealthDevices(string ID);
    }
    public interface ISecurityHealthUserService
    {
        Task<List<UserAccount>> GetHealthUsers(string ID);
    }
}
