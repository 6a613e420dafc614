/*
 * Publishes server features, server info and upgrade file lists as observable streams whose values
 * may be null. It also has async calls that switch advanced logging and fetch upgrade file info.
 */
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;

namespace Dravavik.Common.Contracts;

public interface IAppVersionHandler
{
    IObservable<ServerFeatures?> SupportedFeaturesStream { get; }
    IObservable<AppServerInfo?> AppServerInfoStream { get; }
    IObservable<List<UpgradeFilesInfo>?> UpgradeFilesInfoStream { get; }

    Task<bool> UpdateAdvancedLogging(AdvanceLoggingPayload model, bool start, bool isNvr);
    Task GetUpgradeFileInfo();
} 
