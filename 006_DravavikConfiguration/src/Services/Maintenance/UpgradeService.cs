/*
 * Forwards upgrade requests to the application server web API: uploading an upgrade file and
 * starting an upgrade of the application server or of NVRs. Each method returns the client's
 * result unchanged.
 */
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Services.Maintenance
{
    public class UpgradeService : IUpgradeService
    {
        private readonly IWebApiClient _webApiClient;

        public UpgradeService(IWebApiClient webApiClient)
        {
            _webApiClient = webApiClient;
        }

        public async Task<ResponseModel<byte[], ErrorModel>> UploadUpgradeFile(string file)
        {
            // The upload yields a response model with a byte array or an ErrorModel.
            return await _webApiClient.UploadDataAsync<byte[],ErrorModel>("/AppServer/api/v1/upgrade-files", file).ConfigureAwait(false);
        }
        public async Task<bool> UpgradeVersion(UpgradeversionModel model)
        {
            // Returns only PostAsync's bool result.
            return await _webApiClient.PostAsync<UpgradeversionModel>("/AppServer/api/v1/upgrades/application-server/start", model);
        }

        public async Task<bool> UpgradeNvrVersion(UpgradeNvrModel model)
        {
            return await _webApiClient.PostAsync<UpgradeNvrModel>("/AppServer/api/v1/upgrades/nvrs/start", model);
        }
    }
}
