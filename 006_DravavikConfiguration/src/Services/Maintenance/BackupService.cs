/*
 * Acts as a thin client for the application server's backup, restore and file-system endpoints,
 * turning each method into one HTTP call on the injected web API client and returning the
 * deserialized result unchanged. No request state is kept between calls, and every URL is a fixed
 * path under /AppServer/api/v1, with query values appended where a method takes an argument. Error
 * handling and authentication of the calls are left to the web API client.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Services.Maintenance
{
    /// <summary>
    /// Provides services to manage backup operations.
    /// </summary>
    public class BackupService : IBackupService
    {
        /// <summary>
        /// Performs every HTTP request; all methods of this class route through it.
        /// </summary>
        private readonly IWebApiClient _webApiClient;
        private readonly IAuthService _authService;

        /// <summary>
        /// Initializes a new instance of the <see cref="BackupService"/> class.
        /// </summary>
        public BackupService(IWebApiClient webApiClient, IAuthService authService)
        {
            _webApiClient = webApiClient;
            _authService = authService;
        }

        /// <inheritdoc />
        public async Task<BackupModel> GetBackupModels()
        {
            // Reads and writes share this settings path: GetBackupModels issues a GET and
            // SaveBackupModels issues a PUT whose success comes back as a bool.
            var commandUrl = "/AppServer/api/v1/backups/settings";
            return await _webApiClient.GetAsync<BackupModel>(commandUrl).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<bool> SaveBackupModels(SaveBackupModel model)
        {
            var commandUrl = "/AppServer/api/v1/backups/settings";
            return await _webApiClient.PutAsync<SaveBackupModel>(commandUrl, model).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<List<BackupInfo>> GetBackupInfo()
        {
            var commandUrl = "/AppServer/api/v1/backups/info";
            return await _webApiClient.GetAsync<List<BackupInfo>>(commandUrl).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<List<DriveInfoModel>> GetBackupDrives()
        {
            var commandUrl = "/AppServer/api/v1/file-system/drives";
            return await _webApiClient.GetAsync<List<DriveInfoModel>>(commandUrl).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<List<FolderInfo>> GetBackupFolders(string drive)
        {
            // The drive argument becomes the path query value, so the listing works on whatever
            // path string the caller supplies.
            var commandUrl = $"/AppServer/api/v1/file-system/folders?path={drive}";
            return await _webApiClient.GetAsync<List<FolderInfo>>(commandUrl).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<ResponseModel<byte[], ErrorModel>> UploadBackupFile(string file)
        {
            // Returns a response wrapper typed to carry either the byte payload or an ErrorModel;
            // the file string is handed to the client as is.
            return await _webApiClient.UploadDataAsync<byte[], ErrorModel>("/AppServer/api/v1/backup-files", file).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<ErrorModel> RestoreAppServer(RestoreAppServerPayload model)
        {
            // The restore, NVR replace and connection-test posts all pass an uncancellable token
            // and the flag true, and hand back an ErrorModel describing the outcome.
            return await _webApiClient.PostAsync<ErrorModel, RestoreAppServerPayload>("/AppServer/api/v1/backups/application-server-restore", model, CancellationToken.None, true).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<ErrorModel> RestoreNvr(RestoreAppServerPayload model)
        {
            // NVR restore reuses the application-server payload type and differs only in the
            // endpoint path.
            return await _webApiClient.PostAsync<ErrorModel, RestoreAppServerPayload>("/AppServer/api/v1/backups/nvr-restore", model, CancellationToken.None, true).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<ErrorModel> ReplaceNvr(ReplaceNvrPayload model)
        {
            return await _webApiClient.PostAsync<ErrorModel, ReplaceNvrPayload>("/AppServer/api/v1/backups/nvr-replace", model, CancellationToken.None, true).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<bool> RunBackupNow()
        {
            return await _webApiClient.PostAsync<bool>("/AppServer/api/v1/backups/run-now").ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<byte[]> DownladBackupFile(string backupId)
        {
            // The value from GetToken is appended as a further query segment after backupId, and
            // the file is fetched as raw bytes rather than deserialized.
            var url = $"/AppServer/api/v1/backup-files?backupId={backupId}&{_webApiClient.GetToken()}";
            return await _webApiClient.GetByteDataAsync(url).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<ErrorModel> TestConnection(BackupTestConnectionPayload model)
        {
            return await _webApiClient.PostAsync<ErrorModel, BackupTestConnectionPayload>("/AppServer/api/v1/nas/test-connection", model, CancellationToken.None, true).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<ErrorModel> UpdateExportMediaNetworkDestPathUrl(ExportNetworkDrivePathUpdate model)
        {
            // Unlike the posts above, this update uses PUT and passes the flag false.
            return await _webApiClient.PutAsync<ErrorModel, ExportNetworkDrivePathUpdate>("/AppServer/api/v1/export-media/network-destination-path", model, CancellationToken.None, false).ConfigureAwait(false);
        }
    }
}
