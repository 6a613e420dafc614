/*
 * Fetches snapshot bytes for a resource id at a given time in two forms, and submits bulk snapshot
 * requests that report a bool.
 */
using Dravavik.Common.Models.Configuration;

namespace Dravavik.Common.Contracts;

public interface ISnapshotService
{
    Task<byte[]> GetSnapshotData(string resourceId, DateTime dateTime);
    Task<byte[]> GetSnapshotImageData(string resourceId, DateTime dateTime);
    Task<bool> RequestBulkSnapshot(BulkSnapshot bulkSnapShot);
}
