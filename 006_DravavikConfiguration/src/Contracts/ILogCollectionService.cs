using System;
using System.Collections.Generic;
using Dravavik.Common.Models;

namespace Dravavik.Configuration.Contracts
{
    /// <summary>
    /// Provides a mechanism to load agent resources and track their state.
    /// </summary>
    public interface ILogCollectionService
    {
        /// <summary>
        /// Gets a list of configured RAS agents by viewing
        /// resources.
        /// </summary>
        IReadOnlyList<RasAgentInfo> RasAgents { get; }

        /// <summary>
        /// Gets a list of configured app servers by viewing
        /// the app server component view.
        /// </summary>
        IReadOnlyList<AppServer> AppServers { get; }

        /// <summary>
        /// Emits the loaded agents
        /// </summary>
        IObservable<List<RasAgentInfo>> RasAgentInfoStream { get; }

        /// <summary>
        /// Emits the loaded app servers
        /// </summary>
        IObservable<List<AppServer>> AppServerInfoStream { get; }

        /// <summary>
        /// Listens to resources and appserver for configured ras agents and appservers
        /// </summary>
        void LoadResources();   

        /// <summary>
        /// Clears tracked resources and log collection packages.
        /// </summary>
        void ClearResources();
    }
}
