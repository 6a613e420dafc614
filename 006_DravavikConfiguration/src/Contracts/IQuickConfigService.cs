/*
 * Declares quick setup operations: checking whether a default password exists, reading physical
 * network interfaces, and starting, aborting and reporting quick setup. It also covers reading,
 * saving and deleting redundancy settings and switching server. Base64Encode is the only member
 * that does not return a Task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dravavik.Common.Models.App;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Contracts
{
    public interface IQuickConfigService
    {
        Task<ExistenceModel> GetDefaultPwdExistence();
        Task<List<QuickConfigModel>> GetPhysicalNetworkInterface();
        Task<bool> QuickSetupStart(QuickStartModel model);
        Task<bool> QuickSetupAbort();

        Task<List<QuickConfigModel>> GetRedundancyPni(string hostIp);
        Task<ErrorModel> SaveRedundancySetting(RedundencyModel redundancyModel);
        Task<ResponseRedundencyModel> GetRedundancySetting();
        /// <summary>
        /// When a caller omits the timeout, it defaults to Int32.MaxValue seconds.
        /// </summary>
        Task<bool> DeleteRedundancySetting(int timeoutInSecs = Int32.MaxValue);
        Task<bool> SwitchServer();

        Task<QuickSetupReport> QuickSetupReport();
        string Base64Encode(string username, string password);
    }
}
