/*
 * Loads schedule and log-collection resources when the user logs in and clears them when the user
 * logs out. It exposes the config module's logger per instance and through a static property that
 * resolves the service from the container.
 */
using Prism.Ioc;
using System;
using Dravavik.Common.Contracts;
using Dravavik.Configuration.Contracts;
using Module = Dravavik.Common.Modules;

namespace Dravavik.Configuration.Services
{
    class ModuleService : IModuleService
    {
        /// <summary>
        /// Holds the previous login state, so only a change of state triggers work and repeated
        /// values do nothing.
        /// </summary>
        private bool _isLoggedIn;
        private static IModuleService _instance;
        private readonly ISystemLogger _logger;

        public ModuleService(ILoggerFactory loggerFactory, IAuthService authService, IScheduleService scheduleService, ILogCollectionService logCollectionService)
        {
            _logger = loggerFactory.GetSystemLogger(Module.ConfigModule);
            authService.LoginStatusStream.Subscribe(v =>
            {
                if (_isLoggedIn && !v)
                {
                    scheduleService.ClearResources();
                    logCollectionService.ClearResources();
                }
                else if (!_isLoggedIn & v)
                {
                    scheduleService.LoadResources();
                    logCollectionService.LoadResources();
                }
                _isLoggedIn = v;
            });

        }

        ISystemLogger IModuleService.Logger => _logger;

        public static ISystemLogger Logger
        {
            get
            {
                if (_instance == null)
                {
                    // The service is resolved once and cached in the static field for later calls.
                    _instance = ContainerLocator.Container.Resolve<IModuleService>();
                }
                return _instance.Logger;
            }
        }
    }
}
