/*
 * Declares archive rule operations: listing, adding, updating, deleting and bulk enabling or
 * disabling archive models, reading report data, and running a job by id with a JobActionType. Job
 * status is pushed through an observable rather than returned by a call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Common;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.Models.Archive;

namespace Dravavik.Configuration.Contracts
{
    public interface IAutoArchiveService
    {
        Task<bool> Delete(Guid id);
        Task<List<ArchiveModel>> GetArchiveModels();
        /// <summary>
        /// Update returns a ResponseModel carrying ResponseStatus or ErrorModel, not a bare bool as
        /// Delete does.
        /// </summary>
        Task<ResponseModel<ResponseStatus, ErrorModel>> UpdateArchiveModels(ArchiveUpdateModel model, Guid id);
        Task<AddResponseModel> AddArchiveModels(ArchiveAddModel model);
        Task<bool> AddArchiveBultUpdate(List<Guid> ids, bool isEnabled);
        /// <summary>
        /// ArchiveReportData takes an archive id, while GetArchiveReportData takes no argument.
        /// </summary>
        Task<List<ArchiveReportModel>> ArchiveReportData(Guid id);
        Task<List<ArchiveReportModel>> GetArchiveReportData();
        Task<bool> RunArchiveJob(Guid id, JobActionType actionType);
        /// <summary>
        /// ArchiveJobStatusStream is the only property; callers subscribe to it to receive
        /// ArchiveJob values.
        /// </summary>
        IObservable<ArchiveJob> ArchiveJobStatusStream { get; }
    }
}
