using Dravavik.Common.Contracts;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.Models;

namespace Dravavik.Dashboard.ViewModels.Home
{
    /// <summary>
    /// Cyber-security tile: its counts all come from the security health stream (signed-in
    /// users, users without a second session, default-password users and devices).
    /// </summary>
    public class SecurityTileVm : TileVm
    {
        public SecurityTileVm(ContentType contentType, IDashboardService dashboardService, IObservable<HealthInfo> observable,
            INavigationService navigationService, IDashboardNotificationService dashboardNotificationService,
            IResourceService resourceService) :
            base(contentType, dashboardService, observable, navigationService, dashboardNotificationService, resourceService)
        {
        }

        protected override void Initialize()
        {
        }

        protected override void ProcessNotification(HealthInfo v)
        {
            TotalNumber = v.TotalCount;
            HealthyCount = v.OkCount;
            AddHealthStatus(v, _notificationModelList, ContentType);
        }
    }
}
