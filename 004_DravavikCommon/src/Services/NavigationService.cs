/*
 * Passes a region navigation request to Prism's region manager, moving it onto the application's
 * dispatcher thread when the caller is on another thread. An exception thrown by the request is
 * logged to the shell module's logger and does not reach the caller.
 */
using System;
using System.Windows;
using Prism.Navigation;
using Prism.Navigation.Regions;
using Dravavik.Common.Contracts;

namespace Dravavik.Common.Services
{
    /// <summary>
    /// Navigates a region of the shell to a registered view, on the UI thread.
    /// </summary>
    public class NavigationService : INavigationService
    {
        private readonly IRegionManager _regionManager;
        private readonly ISystemLogger _logger;

        public NavigationService(IRegionManager regionManager, ILoggerFactory loggerFactory)
        {
            _regionManager = regionManager;
            _logger = loggerFactory.GetSystemLogger(Modules.ShellModule);
        }

        public void Navigate(string view, INavigationParameters meta, string region)
        {
            void Navigate()
            {
                try
                {
                    _regionManager.RequestNavigate(region, view, meta);
                }
                catch (Exception e)
                {
                    _logger.Error($"Navigation to {view} in {region} failed", e);
                }
            }

            var dispatcher = Application.Current?.Dispatcher;
            // With no running Application, or when already on the UI thread, navigation runs
            // inline; otherwise Invoke blocks the caller until the dispatcher has run it.
            if (dispatcher == null || dispatcher.CheckAccess())
                Navigate();
            else
                dispatcher.Invoke(Navigate);
        }
    }
}
