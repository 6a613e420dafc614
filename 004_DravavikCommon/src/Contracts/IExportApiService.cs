/*
 * Handles download results by Guid: fetch, abort, delete and file download, together with a
 * notification stream and an Init call.
 */
using Dravavik.Common.Models.Export;

namespace Dravavik.Common.Contracts;

public interface IExportApiService
{
    IObservable<Common.Models.Notifications.SystemEvent?> DownloadResultNotification { get; }

    Task AbortDownloadResult(Guid? id);
    Task DeleteDownloadResult(Guid? id);
    /// <summary>
    /// Awaiting the Task yields an IObservable of double values, not the file itself.
    /// </summary>
    Task<IObservable<double>> FileDownloadResult(Guid id, CancellationToken token);
    Task<List<DownloadResult>> GetAllDownloadResult();
    Task<DownloadResult?> GetDownloadResult(Guid id);
    Task<ExportResult?> GetExportResult(Export export);

    void Init();
}
