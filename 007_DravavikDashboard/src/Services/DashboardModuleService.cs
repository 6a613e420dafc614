/*
 * Ties dashboard resources to the login state and exposes the dashboard system logger, both
 * through the interface and statically.
 */
using System.Reactive.Linq;
using Prism.Ioc;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Dashboard.Contracts;

namespace Dravavik.Dashboard.Services
{
    public class DashboardModuleService : IDashboardModuleService
    {
        private bool _isLoggedIn;
        private static IDashboardModuleService _instance;
        private readonly ISystemLogger _logger;
        public DashboardModuleService(
            ILoggerFactory loggerFactory,
            IAuthService authService,
            IDashboardService dashboardService)
        {
            _logger = loggerFactory.GetSystemLogger(Modules.DashboardModule);
            // Only changes of state act: going from logged in to logged out clears resources, and
            // going from logged out to logged in loads them. A repeated value does nothing,
            // because the flag is updated after the check.
            authService.LoginStatusStream.Subscribe(v =>
            {
                if (_isLoggedIn && !v)
                {
                    dashboardService.ClearResources();
                }
                else if (!_isLoggedIn & v)
                {
                    dashboardService.LoadResources();
                }
                _isLoggedIn = v;
            });
        }
        ISystemLogger IDashboardModuleService.Logger => _logger;
        public static ISystemLogger Logger
        {
            get
            {
                // The instance is resolved from the Prism container on first use and then cached
                // in a static field.
                _instance ??= ContainerLocator.Container.Resolve<IDashboardModuleService>();
                return _instance.Logger;
            }
        }
    }
}
