/*
 * Turns resource streams and AppServer web API calls into per-category dashboard health counts,
 * and wraps the dashboard's other API requests. The constructor subscribes to the resource
 * service's NVR and device streams, so those two counts update whenever the resource lists change.
 * App server, gateway and security counts are only produced when LoadResources runs its three
 * queries in the background. Each count goes into a ReplaySubject of size one, so a view that
 * subscribes later still gets the latest value at once. ClearResources pushes empty HealthInfo
 * values into the five health streams.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.Models.Resources;
using Dravavik.Dashboard.Models;
using System.Collections.Concurrent;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Dravavik.Dashboard.Services;

public class DashboardService: Contracts.IDashboardService
{
    private IResourceService _resourceService;
    private readonly IWebApiClient _webApiClient;
    public int DefaultPasswordDevices = 0;
    public IObservable<HealthInfo> AppServerHealthStream => _cachedAppServerStatuses;
    public IObservable<HealthInfo> NvrHealthStream => _cachedNvrStatuses;
    public IObservable<HealthInfo> DeviceHealthStream => _cachedDeviceStatuses;
    public IObservable<HealthInfo> GatewayHealthStream => _cachedGatewayStatuses;
    public IObservable<HealthInfo> SecurityHealthStream => _cachedSecurityStatuses;
    public Dictionary<Guid, AppServer> AppServerInfo { get; set; }
    /// <summary>
    /// Each subject keeps only the most recent value and replays it to new subscribers; the public
    /// health streams expose these subjects as IObservable.
    /// </summary>
    private readonly ReplaySubject<HealthInfo> _cachedNvrStatuses = new ReplaySubject<HealthInfo>(1);
    private readonly ReplaySubject<HealthInfo> _cachedDeviceStatuses = new ReplaySubject<HealthInfo>(1);
    private readonly ReplaySubject<HealthInfo> _cachedAppServerStatuses = new ReplaySubject<HealthInfo>(1);
    private readonly ReplaySubject<HealthInfo> _cachedGatewayStatuses = new ReplaySubject<HealthInfo>(1);
    private readonly ReplaySubject<HealthInfo> _cachedSecurityStatuses = new ReplaySubject<HealthInfo>(1);
    private readonly ReplaySubject<int> _cachedSecurityWarning= new ReplaySubject<int>(1);
    public IObservable<int> SecurityWarningStream => _cachedSecurityWarning;
    public DashboardService(IWebApiClient webApiClient, IResourceService resourceService)
    {
        _webApiClient = webApiClient;
        _resourceService = resourceService;

        #region Update Resource Count
       
        // Only NVRs with the AICamera subtype are counted, so an NVR list of five with two
        // AICamera entries publishes TotalCount 2.
        _resourceService.NvrStream.Select(s => s.Where(n => n.ServerSubType == ServerSubType.AICamera))
            .Subscribe(v =>
            {
                HealthInfo healthInfo = new HealthInfo()
                {
                    TotalCount = v.Count(),
                    ResourceCategory = ResourceCategory.NVR
                };
                _cachedNvrStatuses.OnNext(healthInfo);
            });

        // Null entries in the device list are skipped, so a list of four with one null publishes
        // TotalCount 3.
        resourceService.DevicesStream.Subscribe(v =>
        {
            
            HealthInfo healthInfo = new HealthInfo()
            {
                TotalCount = v.Count(k => k != null),
                ResourceCategory = ResourceCategory.Camera
            };

            _cachedDeviceStatuses.OnNext(healthInfo);

        });
        #endregion
    }

    public async Task<VirtualSpace> GetAppServerVirtualInfo()
    {
        var path = "/AppServer/api/v1/dashboard/destination-path-available-space";
        return await _webApiClient.GetAsync<VirtualSpace>(path).ConfigureAwait(false);
    }

    /// <summary>
    /// An empty or null sourceId returns null without calling the server, so callers must handle a
    /// null list. Type 1 asks for the last hour grouped by minute, and type 2 asks for the last
    /// day.
    /// </summary>
    public async Task<List<DashboardSampling>> GetDashboardSampling(int type = 1, string sourceId = "",int sampleType=10000)
    {
        if (string.IsNullOrEmpty(sourceId))
        {
            return null;
        }
        var path = "/AppServer/api/v1/dashboard-sampling";
        var dashboardSampling = new DashboardSamplingPayLoad();
        // Times are taken in UTC and formatted with FFF, which drops trailing zero fractions. For
        // example, at 14:05 UTC type 1 covers 13:05 to 14:05, and type 2 covers the previous day
        // at 14:05 to now.
        var dateTime=DateTime.Now.ToUniversalTime();
        dashboardSampling.StartTime = (dateTime.AddHours(-1)).ToString("yyyy-M-dd HH:mm:ss:FFF");
        dashboardSampling.EndTime = dateTime.ToString("yyyy-M-dd HH:mm:ss:FFF");
        dashboardSampling.SourceID = sourceId;
        dashboardSampling.SampleType =  sampleType;
        dashboardSampling.ResponseType = 2;
        dashboardSampling.GroupByType = "Minute";
        // Type 2 keeps the minute grouping but overwrites the start time and response type and
        // adds a 10-unit aggregate interval; any other type value falls back to the one-hour
        // request.
        if (type == 2)
        {
            dashboardSampling.StartTime = (dateTime.AddDays(-1)).ToString("yyyy-M-dd HH:mm:ss:FFF");
            dashboardSampling.ResponseType = 3;
            dashboardSampling.AggregateTimeInterval = 10;
        }
        return await _webApiClient.PostAsync<List<DashboardSampling>, DashboardSamplingPayLoad>(path, dashboardSampling).ConfigureAwait(false);
    }
    public async Task<int> GetOpenAlarmCount()
    {
        var path = "/AppServer/api/v1/open-alarm-count";
        return await _webApiClient.GetAsync<int>(path).ConfigureAwait(false);
    }

    /// <summary>
    /// A null server list leaves AppServerInfo and the stream unchanged. ToDictionary throws if two
    /// servers share an Id.
    /// </summary>
    async Task GetAppServersInfo()
    {
        var path = "/AppServer/api/v1/application-servers";
        var servers = await _webApiClient.GetAsync<List<AppServer>>(path).ConfigureAwait(false);
        if (servers!=null)
        {
            AppServerInfo = servers.ToDictionary(k => k.Id, d => d);

            HealthInfo healthInfo = new HealthInfo()
            {
                TotalCount = servers.Count(),
                ResourceCategory = ResourceCategory.AppServer
            };

            _cachedAppServerStatuses.OnNext(healthInfo);
        }


    }

    async Task GetInternetGatewayInfo()
    {

   
        var path = "/AppServer/api/v1/internet-gateways";
        var gateways = await _webApiClient.GetAsync<List<Common.Models.Configuration.InternetGatewayModel>>(path).ConfigureAwait(false);

        if (gateways!=null)
        {
            HealthInfo healthInfo = new HealthInfo()
            {
                TotalCount = gateways.Count(),
                ResourceCategory = ResourceCategory.Gateway
            };

            _cachedGatewayStatuses.OnNext(healthInfo);
        }

       

    }
    /// <summary>
    /// The three requests start together and are awaited as a group before any result is read. A
    /// null response or null Data counts as zero.
    /// </summary>
    async Task GetSyberSecurityHealthInfo()
    {

 
        var device = GetDefaultPassDevices();
        var user= GetDefaultPassUser();
        var loggedUser = GetLoggedInUser();
        await Task.WhenAll(device,user,loggedUser);

        var deviceCount =(await device)?.Data?.Count ?? 0;

        var usercount=(await user)?.Data?.Count ?? 0;

       // Sessions are grouped by UserID ignoring case. For sessions alice, ALICE and bob,
       // uniqueCount is 2 and duplicateLoginCount is 1, so TotalCount is 2 and OkCount is 1.
       var sessionsByUser= (await loggedUser)?.GroupBy(v => v.UserID,StringComparer.OrdinalIgnoreCase);

        var uniqueCount = sessionsByUser?.Count() ?? 0; 
       var duplicateLoginCount = sessionsByUser?.Where(s => s.Count() > 1).Count() ?? 0;
       

        // WarningCount adds users and devices that still use default passwords, for example 3
        // users plus 4 devices gives 7.
        HealthInfo healthInfo = new HealthInfo()
        {
            TotalCount = uniqueCount,
            OkCount= uniqueCount- duplicateLoginCount,
            WarningCount = usercount+ deviceCount,
            ResourceCategory = ResourceCategory.Security
        };

        _cachedSecurityStatuses.OnNext(healthInfo);

    }

    public async Task<DefaultPassDevice> GetDefaultPassDevices()
    {
        var path = "/AppServer/api/v1/cyber-security/default-device-password";
        return await _webApiClient.GetAsync<DefaultPassDevice>(path).ConfigureAwait(false);
    }
    public async Task<DefaultUserPass> GetDefaultPassUser()
    {
        var path = "/AppServer/api/v1/cyber-security/default-user-password";
        return await _webApiClient.GetAsync<DefaultUserPass>(path).ConfigureAwait(false);
    }
    public async Task<List<LoggedInUser>> GetLoggedInUser()
    {
        var path = "/AppServer/api/v1/cyber-security/get-current-logged-in-users";
        return await _webApiClient.GetAsync<List<LoggedInUser>>(path).ConfigureAwait(false);
    }

    /// <summary>
    /// Each empty HealthInfo replaces the cached value, so new subscribers also see the cleared
    /// state rather than the old counts.
    /// </summary>
    public void ClearResources()
    {
        _cachedNvrStatuses.OnNext(new HealthInfo());
        _cachedDeviceStatuses.OnNext(new HealthInfo());
        _cachedAppServerStatuses.OnNext(new HealthInfo());
        _cachedSecurityStatuses.OnNext(new HealthInfo());
        _cachedGatewayStatuses.OnNext(new HealthInfo());
    }
    /// <summary>
    /// Returns at once; the three queries run on the thread pool, and their results arrive only
    /// through the health streams.
    /// </summary>
    public void LoadResources()
    {
      
        _ = Task.Run(async () =>
        {

            
            var appServersT = GetAppServersInfo();
            var securityT = GetSyberSecurityHealthInfo();
            var gatewayT = GetInternetGatewayInfo();

            await Task.WhenAll(appServersT, securityT, gatewayT);
        });
    }

    public async Task<CameraGrid> GetNVRInfo(Guid ID)
    {
        var path = $"/AppServer/api/v1/nvrs/{ID}/statistics";
        return await _webApiClient.GetAsync<CameraGrid>(path).ConfigureAwait(false);
    }

    #region Accounting

    public async Task<bool> ForceLogout(SignoutModel payload)
    {
        var path = "/AppServer/api/v1/force-logout";
        return await _webApiClient.PostAsync<bool, SignoutModel>(path, payload).ConfigureAwait(false);
    }
    public async Task<bool> RemoveDevicePassword(string ID)
    {
        var path = $"/AppServer/api/v1/cyber-security/device-password-remove/{ID}";
        return await _webApiClient.GetAsync<bool>(path).ConfigureAwait(false);
    }
    public async Task<bool> RemoveUserPassword(string ID)
    {
        var path = $"/AppServer/api/v1/cyber-security/user-password-remove/{ID}";
        return await _webApiClient.GetAsync<bool>(path).ConfigureAwait(false);
    }
    public async Task<bool> RemoveUpdateMessage()
    {
        var path = "/AppServer/api/v1/remove-uppdate-message";
        return await _webApiClient.PostAsync<bool>(path).ConfigureAwait(false);
    }
    #endregion


    /// <summary>
    /// isFilter chooses between the resource service's DeviceInfo and AllDeviceInfo maps. Device
    /// events look up their source id directly, while other events first find the resource and then
    /// its owning device. Devices with the Svr subtype are excluded, and (null, null) is returned
    /// when nothing matches.
    /// </summary>
    public (Device,ResourceModel) GetDeviceResourcePair(SystemEvent v,bool isFilter=true)
    {

        var deviceInfo = isFilter ? _resourceService.DeviceInfo : _resourceService.AllDeviceInfo;

        if (v.SourceType == SourceType.Device)
        {
            if (deviceInfo?.TryGetValue(v.SourceId, out var _device) == true && _device.ServerSubType!= ServerSubType.Svr) 
            {
                return (_device,null);
            }
        }
        else
        {
            var resource= _resourceService.ResourceStreamModels.FirstOrDefault(s => s.Id == v.SourceId);
            if (resource!=null && deviceInfo?.TryGetValue(resource.DeviceId, out var _device) == true && _device.ServerSubType != ServerSubType.Svr)
            {
                return (_device, resource);
            }
        }

        return (null,null);


    }

    /// <summary>
    /// Maps the device to its resource ids and keeps only those that exist as Camera resources. A
    /// known device with no camera resources gives an empty string, while an unknown device gives
    /// "N/A".
    /// </summary>
    public string GetDeviceResourceNames(Guid deviceId,ResourceCategory category)
    {
        if (_resourceService.ResourceDeviceMap.TryGetValue(deviceId, out var resourceIds))
        {
            // Each id searches the whole ResourceStreamModels list, so the cost grows with the
            // number of ids times the list length.
            var resourceNames = resourceIds.Select(r => _resourceService.ResourceStreamModels.FirstOrDefault(v => v.Id == r && v.ResourceType == ResourceType.Camera)).Where(k => k != null).Select(v => v.Name).ToList();

            return string.Join(",",resourceNames);
        }
        return "N/A";
    }
}
