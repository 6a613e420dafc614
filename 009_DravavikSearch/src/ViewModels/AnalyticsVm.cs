/*
 * Defines the analytics search entry: it registers an audit key, sets its header, its icon and
 * order 4 in Initialize, and records each click with the audit logger.
 */
using System;
using Dravavik.Common.UI.Helpers;
using static Dravavik.Search.Helpers.ResourceKeys;

namespace Dravavik.Search.ViewModels
{
    class AnalyticsVm : SearchVm
    {
        public AnalyticsVm() : base()
        {
            _auditLogger.Register("Search_AnalyticSearch");
        }

        public override void Initialize()
        {
            Header = AnalyticsSearch;
            IconKey = IconKeys.AnalyticsSearch;
            Order = 4;
        }

        /// <summary>
        /// Because the method is async void, only cancellation is caught here; any other exception
        /// from Log is not handled.
        /// </summary>
        public override async void LogClick()
        {
            try
            {
                await _auditLogger.Log("Search_AnalyticSearch", "AnalyticSearch", "Click", "Clicked to: agentvi");
            }
            catch (OperationCanceledException) { }
        }
        public override void Logout() { }
    }
}
