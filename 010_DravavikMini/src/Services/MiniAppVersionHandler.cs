/*
 * Satisfies IAppVersionHandler with fixed, neutral results: none of its streams is ever given a
 * value, advanced logging always reports false, and the upgrade query completes without doing
 * anything.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using System;
using System.Reactive.Subjects;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;

namespace Dravavik.Mini.Services
{
    public class MiniAppVersionHandler : IAppVersionHandler
    {
        private Subject<ServerFeatures> _getSupportedFeatures;
        /// <summary>
        /// The backing field is never assigned in this class, so each read returns a new Subject
        /// that no code pushes to.
        /// </summary>
        public IObservable<ServerFeatures> SupportedFeaturesStream => _getSupportedFeatures 
                                                                      ?? new Subject<ServerFeatures>();

        private Subject<AppServerInfo> _appServerInfo;
        public IObservable<AppServerInfo> AppServerInfoStream => _appServerInfo 
                                                                      ?? new Subject<AppServerInfo>();

        /// <summary>
        /// Unlike the two streams above, this is a single instance returned on every read.
        /// </summary>
        private readonly Subject<List<UpgradeFilesInfo>> _upgradeFilesInfo = new Subject<List<UpgradeFilesInfo>>();
        public IObservable<List<UpgradeFilesInfo>> UpgradeFilesInfoStream => _upgradeFilesInfo;

        public Task<bool> UpdateAdvancedLogging(AdvanceLoggingPayload model, bool start, bool isNvr)
        {
            return Task.FromResult(false);
        }

        public Task GetUpgradeFileInfo()
        {
            return Task.CompletedTask;
        }
    }
}
