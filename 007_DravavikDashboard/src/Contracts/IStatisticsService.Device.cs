/*
 * Declares async lookups keyed by a string ID: a list of camera health devices, and a camera grid.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dravavik.Dashboard.Models;

namespace Dravavik.Dashboard.Contracts
{
    public interface ICameraHealthDeviceService
    {
        Task<List<CameraHealthDevices>> GetHealthDevices(string ID);
        Task<CameraGrid> GetNVRInfo(string ID);
    }
}
