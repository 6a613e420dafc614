/*
 * Fetches the device list and per-NVR statistics from the app server through the injected web API
 * client.
 */
using Dravavik.Common.Contracts;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.Models;

namespace Dravavik.Dashboard.Services;

public class CameraHealthDeviceService : ICameraHealthDeviceService
{
    private readonly IWebApiClient _webApiClient;

    public CameraHealthDeviceService(IWebApiClient webApiClient)
    {
        _webApiClient = webApiClient;
    }

    /// <summary>
    /// Any exception from the request is caught and turned into an empty list, so callers cannot
    /// tell a failed call from having no devices.
    /// </summary>
    public async Task<List<CameraHealthDevices>> GetHealthDevices(string ID)
    {
        try
        {
            string url = $"/AppServer/api/v1/devices";
            return await _webApiClient.GetAsync<List<CameraHealthDevices>>(url)
                .ConfigureAwait(false);
        }
        catch (Exception e)
        {
            return new List<CameraHealthDevices>();
        }
    }

    /// <summary>
    /// Unlike GetHealthDevices, this method lets errors from the request reach the caller.
    /// </summary>
    public async Task<CameraGrid> GetNVRInfo(string nvrId)
    {
        string url = $"/AppServer/api/v1/nvrs/{nvrId}/statistics";
        return await _webApiClient.GetAsync<CameraGrid>(url)
            .ConfigureAwait(false);
    }
}
