/*
 * Declares internal procedure operations: listing procedures as ResourceModels, creating and
 * updating with a ProcedureModel that is also returned, deleting by Guid, and uploading or
 * downloading procedure files.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Contracts
{
    internal interface IProcedureService
    {
        Task<List<ResourceModel>> GetProcedures();
        Task<ProcedureModel> CreateProcedures(ProcedureModel procedureModel);
        Task<ProcedureModel> UpdateProcedures(ProcedureModel procedureModel);
        Task<bool> DeleteProcedures(Guid procedureId);
        /// <summary>
        /// Upload identifies the file by a string fileId and fileName, while DownloadProcedureFile
        /// takes a Guid.
        /// </summary>
        Task<ResponseModel<byte[], ErrorModel>> UploadProcedureFile(Guid procedureId, string fileId, string fileName);
        Task<byte[]> DownloadProcedureFile(Guid fileId);
    }
}
