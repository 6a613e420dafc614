/*
 * Sends alarm-monitor updates, deletes and reload commands to the server through the web client,
 * and offers two static helpers that turn a ResourceModel into the request or response shape for a
 * monitor. The helpers hold no state and make no calls, so they can be used before or after any of
 * the network methods.
 */
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.VMDC;
using Dravavik.Configuration.Contracts;

namespace Dravavik.Configuration.Services.Resources
{
    public class ConfigMonitorService : IConfigMonitorService
    {
        private readonly IWebApiClient _webApiClient;
        public ConfigMonitorService(IWebApiClient webApiClient)
        {
            _webApiClient = webApiClient;
        }

        public async Task<ResourceModel> UpdateMonitor(MonitorInfoRequest monitorInfo)
        {
            var url = $"/AppServer/api/v1/AlarmMonitoring/{monitorInfo.Id}";
            // The route id is the request's string Id, which GetMonitorInfoModel fills from the
            // resource's Guid; throwExceptionForFailedResult is set to false, so how a failed
            // update shows up is left to the client under that setting.
            return await _webApiClient.PutAsync<ResourceModel, MonitorInfoRequest>(url, monitorInfo, throwExceptionForFailedResult:false).ConfigureAwait(false);
        }

        public async Task<bool> DeleteMonitor(string id)
        {
            var url = $"/AppServer/api/v1/AlarmMonitoring/{id}";
            return await _webApiClient.DeleteAsync(url).ConfigureAwait(false);
        }

        public async Task<bool> ReloadMonitor(VmdcStatePayload data)
        {
            // Posts to a fixed route with no id in it, unlike the update and delete calls above.
            var url = "/AppServer/api/v1/alarmmonitoring/vmdccommand";
            return await _webApiClient.PostAsync(url, data).ConfigureAwait(false);
        }

        public static MonitorInfoRequest GetMonitorInfoModel(ResourceModel s)
        {
            // Copies only the fields a monitor request carries; Name is filled from MonitorName,
            // and the Guid Id becomes its default string form with hyphens.
            return new MonitorInfoRequest
            {
                ClientMachineName = s.ClientMachineName,
                DetachedViewId = s.DetachedViewId,
                GridId = s.GridId,
                Id = s.Id.ToString(),
                IsAutoLayout = s.IsAutoLayout,
                IsEnable = s.IsEnable,
                LayoutSetting = s.LayoutSetting,
                MonitorId = s.MonitorId,
                MonitorName = s.MonitorName,
                Name = s.MonitorName,
                TileNumber = s.TileNumber,
                UserName = s.UserName,
                VmdcExtraData = s.VmdcExtraData
            };
        }

        public static MonitorInfoResponse GetMonitorInfoResponseModel(ResourceModel s)
        {
            // The same mapping as above plus display, ordering and permission fields; Name again
            // comes from MonitorName, so both shapes carry the same name value.
            return new MonitorInfoResponse
            {
                ChangeIcon = s.ChangeIcon,
                ClientMachineName = s.ClientMachineName,
                Description = s.Description,
                DetachedViewId = s.DetachedViewId,
                Enabled = s.Enabled,
                EncoderOrder = s.EncoderOrder,
                Fixed = s.Fixed,
                GridId = s.GridId,
                Id = s.Id.ToString(),
                IsAutoLayout = s.IsAutoLayout,
                IsEnable = s.IsEnable,
                LayoutSetting = s.LayoutSetting,
                MonitorId = s.MonitorId,
                MonitorName = s.MonitorName,
                Name = s.MonitorName,
                Permissions = s.Permissions,
                ResourceType = s.ResourceType,
                ShortcutNumber = s.ShortcutNumber,
                TileNumber = s.TileNumber,
                UserName = s.UserName,
                Visible = s.Visible,
                VmdcExtraData = s.VmdcExtraData,
            };
        }
    }
}
