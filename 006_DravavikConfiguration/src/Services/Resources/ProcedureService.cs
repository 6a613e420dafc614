/*
 * Manages procedures on the server: lists, creates, updates and deletes them, and uploads or
 * downloads their attached files. Each method builds one route and hands the call to the web
 * client; create and update return the model the server sends back rather than a flag.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Services.Resources
{
    public class ProcedureService:IProcedureService
    {
        private readonly IWebApiClient _webApiClient;
        public ProcedureService(IWebApiClient webApiClient)
        {
            _webApiClient = webApiClient;
        }

        public async Task<List<ResourceModel>> GetProcedures()
        {
            var url =$"/AppServer/api/v1/procedure";
            return await _webApiClient.GetAsync<List<ResourceModel>>(url).ConfigureAwait(false);
        }
        
        public async Task<ProcedureModel> CreateProcedures(ProcedureModel procedureModel)
        {
            var url = "/AppServer/api/v1/procedure";
            // throwExceptionForFailedResult is false, so callers read the outcome of the create
            // from the returned model instead of catching an exception raised here.
            return await _webApiClient.PostAsync<ProcedureModel, ProcedureModel>(url, procedureModel, throwExceptionForFailedResult:false).ConfigureAwait(false);
        }
        
        public async Task<ProcedureModel> UpdateProcedures(ProcedureModel procedureModel)
        {
            var url = $"/AppServer/api/v1/procedure/{procedureModel.Id}";
            // The route id comes from the model, so Id must be set before updating.
            return await _webApiClient.PutAsync<ProcedureModel, ProcedureModel>(url, procedureModel, throwExceptionForFailedResult:false).ConfigureAwait(false);
        }
        
        public async Task<bool> DeleteProcedures(Guid procedureId)
        {
            var url = $"/AppServer/api/v1/procedure/{procedureId}";
            return await _webApiClient.DeleteAsync(url).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the upload result; the procedure id goes in the query
        /// and the file id in the path.
        /// </summary>
        public async Task<ResponseModel<byte[], ErrorModel>> UploadProcedureFile(Guid procedureId,string fileId,string fileName)
        {
            // For example, file id F and procedure id P give
            // /AppServer/api/v1/procedure-files/F?id=P.
            var url = $"/AppServer/api/v1/procedure-files/{fileId}?id={procedureId}";
            return await _webApiClient.UploadDataAsync<byte[], ErrorModel>(url, fileName).ConfigureAwait(false);
        }

        public async Task<byte[]> DownloadProcedureFile(Guid fileId)
        {
            // The whole query string is the value GetToken returns, and the bytes come back
            // exactly as GetByteDataAsync reads them.
            var url = $"/AppServer/api/v1/procedure-files/{fileId}?{_webApiClient.GetToken()}";
            return await _webApiClient.GetByteDataAsync(url).ConfigureAwait(false);
        }
    }
}
