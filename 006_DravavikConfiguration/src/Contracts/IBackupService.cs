/*
 * Declares backup and restore operations: reading and saving backup configuration, listing
 * backups, drives and the folders on a given drive, uploading and downloading backup files,
 * restoring or replacing servers, running a backup now and testing a connection.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Contracts
{
    public interface IBackupService
    {
        Task<BackupModel> GetBackupModels();
        Task<bool> SaveBackupModels(SaveBackupModel model);
        Task<List<BackupInfo>> GetBackupInfo();
        Task<List<DriveInfoModel>> GetBackupDrives();
        Task<List<FolderInfo>> GetBackupFolders(string drive);
        /// <summary>
        /// Upload takes the file as a string and answers with a ResponseModel of byte[] or
        /// ErrorModel.
        /// </summary>
        Task<ResponseModel<byte[], ErrorModel>> UploadBackupFile(string file);
        /// <summary>
        /// The restore, replace, test-connection and path-update members return an ErrorModel
        /// instead of a bool.
        /// </summary>
        Task<ErrorModel> RestoreAppServer(RestoreAppServerPayload model);
        /// <summary>
        /// RestoreNvr uses the same RestoreAppServerPayload type as RestoreAppServer.
        /// </summary>
        Task<ErrorModel> RestoreNvr(RestoreAppServerPayload model);
        Task<ErrorModel> ReplaceNvr(ReplaceNvrPayload model);
        Task<bool> RunBackupNow();
        Task<ErrorModel> TestConnection(BackupTestConnectionPayload model);
        Task<byte[]> DownladBackupFile(string backupId);
        Task<ErrorModel> UpdateExportMediaNetworkDestPathUrl(ExportNetworkDrivePathUpdate model);
    }
}
