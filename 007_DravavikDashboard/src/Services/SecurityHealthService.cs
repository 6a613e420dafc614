/*
 * Reads the two default-password lists from the web API. The device service returns the devices as
 * received. The user service maps each entry to a UserAccount with only Id and UserName set. In
 * both, a null response or null Data gives an empty list rather than null.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App;
using Dravavik.Dashboard.Constants;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.Models;

namespace Dravavik.Dashboard.Services;

/// <summary>
/// Devices whose password is still the default one.
/// </summary>
public class SecurityHealthDeviceService : ISecurityHealthDeviceService
{
    private readonly IWebApiClient _webApiClient;

    public SecurityHealthDeviceService(IWebApiClient webApiClient)
    {
        _webApiClient = webApiClient;
    }

    public async Task<List<SecurityHealthDevices>> GetHealthDevices(string ID)
    {
        // ConfigureAwait(false) lets the continuation run without returning to the caller's
        // context, so it may finish off the UI thread.
        var devices = await _webApiClient.GetAsync<DefaultPassDevice>(DashboardUrl.DefaultDevicePassWordUrl).ConfigureAwait(false);
        return devices?.Data ?? new List<SecurityHealthDevices>();
    }
}

/// <summary>
/// Users whose password is still the default one.
/// </summary>
public class SecurityHealthUserService : ISecurityHealthUserService
{
    private readonly IWebApiClient _webApiClient;

    public SecurityHealthUserService(IWebApiClient webApiClient)
    {
        _webApiClient = webApiClient;
    }

    public async Task<List<UserAccount>> GetHealthUsers(string ID)
    {
        var users = await _webApiClient.GetAsync<DefaultUserPass>(DashboardUrl.DefaultUserPassUrl).ConfigureAwait(false);
        // For example, two entries with Id and UserName become two UserAccount objects carrying
        // just those two values.
        return users?.Data?.Select(v => new UserAccount { Id = v.Id, UserName = v.UserName }).ToList() ?? new List<UserAccount>();
    }
}
