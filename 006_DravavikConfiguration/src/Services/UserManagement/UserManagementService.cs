/*
 * Client for user, role, group, authentication-mode and Active Directory settings on the web API.
 * Every method except the two Base64 helpers builds a path from PathConstants and passes it to the
 * shared IWebApiClient. Depending on the call, the result is read as a bool, a model, an
 * ErrorModel or a ResponseModel carrying either a result or an error. The Base64 helpers work
 * locally: Base64Encode builds an HTTP Basic value and Base64Decode recovers its password part.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Enums;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using static System.Net.WebRequestMethods;

namespace Dravavik.Configuration.Services.UserManagement
{
    public class UserManagementService : IUserManagementService
    {
        #region Private Member

        private readonly IWebApiClient _webApiClient;

        #endregion Private Member

        #region Public methods

        public UserManagementService(IWebApiClient webApiClient)
        {
            _webApiClient = webApiClient;
        }

        /// <summary>
        /// The id goes into the path before "/activate", and the POST carries no body.
        /// </summary>
        public Task<bool> ActivateAuthService(string AuthId)
        {
            string apiPath = $"{PathConstants.GetAuthenticateService}/{AuthId}/activate";
            return _webApiClient.PostApiAsync(apiPath);
        }

        /// <summary>
        /// Methods that return the client's task without async/await build no state machine, so a
        /// synchronous exception from the client is thrown at the call rather than stored in the
        /// task.
        /// </summary>
        public Task<List<AuthenticationMode>>  GetAuthenticationService()
        {
            string apiPath = PathConstants.GetAuthenticateService;
            return _webApiClient.GetAsync<List<AuthenticationMode>>(apiPath);
        }

        public Task<List<AuthorizationRole>> GetAuthorizationRoles()
        {
            // Adds lightweight=true as a query flag. GetUserPermission fetches one role by id
            // without it.
            string apiPath = $"{PathConstants.GetRoles}?lightweight=true";
            return _webApiClient.GetAsync<List<AuthorizationRole>>(apiPath);
        }

        public Task<EmergencyAuthPermission> GetEmergencyAuthPermission()
        {
            string apiPath = PathConstants.EmergencyAuth;
            return _webApiClient.GetAsync<EmergencyAuthPermission>(apiPath);
        }
      public Task<ActiveDirectory> GetActiveDirectorySetting()
        {
            string apiPath = PathConstants.ActiveDirectorySettings;
            return _webApiClient.GetAsync<ActiveDirectory>(apiPath);
        }
        /// <summary>
        /// Save uses POST and update uses PUT on the same ActiveDirectorySettings path.
        /// </summary>
        public Task<bool> SaveActiveDirectorySetting(ActiveDirectory activeDirectory)
        {
            string apiPath = PathConstants.ActiveDirectorySettings;
            return _webApiClient.PostAsync(apiPath, activeDirectory);
        }

        public Task<bool> UpdateActiveDirectorySetting(ActiveDirectory activeDirectory)
        {
            string apiPath = PathConstants.ActiveDirectorySettings;
            return _webApiClient.PutAsync(apiPath, activeDirectory);
        }

        public Task<bool> UpdateEmergencyAuthPermission(EmergencyAuthPermission emergencyAuth)
        {
            string apiPath = PathConstants.EmergencyAuth;
            return _webApiClient.PutAsync(apiPath, emergencyAuth);
        }

        /// <summary>
        /// Posts the settings to the test endpoint and reads an ErrorModel back, passing default
        /// and true like the other ErrorModel-returning calls.
        /// </summary>
        public Task<ErrorModel> VerifyActiveDirectorySetting(ActiveDirectory activeDirectory)
        {
            string apiPath = PathConstants.TestActiveDirectory;
            return _webApiClient.PostAsync<ErrorModel,ActiveDirectory>(apiPath, activeDirectory,default,true);
        }
        /// <summary>
        /// Reverses Base64Encode by removing the "Basic " prefix, decoding the Base64 to UTF-8 text
        /// and returning what follows the first colon. A value built from "user" and "pa:ss"
        /// therefore yields "pa:ss", because Split is limited to two parts. Null, empty or
        /// whitespace input returns an empty string.
        /// </summary>
        public string Base64Decode(string password)
        {
            var newPassword = password?.Replace("Basic ", "");
            if(!string.IsNullOrWhiteSpace(password))
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(newPassword)).Split(":", 2)?[1];
            }
            return string.Empty;
        }
        /// <summary>
        /// Builds an HTTP Basic authorization value: "user" and "pw" become "Basic " followed by
        /// the Base64 of the UTF-8 bytes of "user:pw".
        /// </summary>
        public string Base64Encode(string username, string password)
        {
            var finalText = username + ":" + password;
            return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(finalText));
        }
        public Task<List<UserAccount>> LoadUserAccounts()
        {
            string apiPath = PathConstants.UserAccount;
            return _webApiClient.GetAsync<List<UserAccount>>(apiPath);
        }

        public async Task<bool> DeleteUser(string userId)
        {
            // Appends the id string after a slash as given. UpdateUser and GetUserById build the
            // same per-user path.
            string apiPath = PathConstants.UserAccount + "/" + userId;
            return await _webApiClient.DeleteAsync(apiPath);
        }
        /// <summary>
        /// Bulk deletion is a POST to the "bulk-delete" sub-path with the BulkOperation as body,
        /// not an HTTP DELETE.
        /// </summary>
        public async Task<bool> DeleteBulkUsers(BulkOperation<DeleteServerBulkRequest> bulkOperation)
        {
            string apiPath = $"{PathConstants.UserAccount}/bulk-delete";
            return await _webApiClient.PostAsync(apiPath, bulkOperation).ConfigureAwait(false);
        }
        /// <summary>
        /// Returns an AuthResponse or an ErrorModel inside a ResponseModel. CreateUser posts to the
        /// same path but reads only a Guid.
        /// </summary>
        public Task<ResponseModel<AuthResponse, ErrorModel>> AddNewUser(UserAccount userAccount)
        {
            string apiPath = PathConstants.UserAccount;
         return  _webApiClient.PostAsyncWithErrorResponse<AuthResponse, ErrorModel, UserAccount>(apiPath, userAccount);
        }

        public async Task<bool> UpdateUser(UserAccount account, string userId)
        {
            string apiPath = PathConstants.UserAccount + "/" + userId;
            return await _webApiClient.PutAsync(apiPath,account);
        }

        public Task<List<PermissionFeature>> GetPermissionFeature()
        {
            var apiPath = PathConstants.UnityFeatures;
            return  _webApiClient.GetAsync<List<PermissionFeature>>(apiPath);
        }
        public Task<AuthorizationRole> GetUserPermission(Guid roleId)
        {
            var apiPath =$"{PathConstants.GetRoles}/{roleId}";
            return _webApiClient.GetAsync<AuthorizationRole>(apiPath);
        }

        /// <summary>
        /// Sends a PUT to the role's own path and reads an ErrorModel back, using the same extra
        /// arguments as VerifyActiveDirectorySetting.
        /// </summary>
        public Task<ErrorModel> UpdateRolePermission(UpdateAuthRole authorizationRole, Guid roleId)
        {
            var apiPath = $"{PathConstants.GetRoles}/{roleId}";
            return  _webApiClient.PutAsync<ErrorModel,UpdateAuthRole>(apiPath,authorizationRole, default, true);
        }

        /// <summary>
        /// Adding posts to the roles collection and reads an AuthResponse or an ErrorModel, unlike
        /// the update, which reads only an ErrorModel.
        /// </summary>
        public async Task<ResponseModel<AuthResponse, ErrorModel>> AddRolePermission(UpdateAuthRole authorizationRole)
        {
            var apiPath = $"{PathConstants.GetRoles}";
            return await _webApiClient.PostAsyncWithErrorResponse<AuthResponse,ErrorModel, UpdateAuthRole>(apiPath, authorizationRole).ConfigureAwait(false);
        }

        public Task<List<UserGroup>> GetUserGroup()
        {
            var apiPath = $"{PathConstants.UserGroup}";
            return _webApiClient.GetAsync<List<UserGroup>>(apiPath);
        }

        public Task<List<UserAccount>> GetUsers()
        {
            var apiPath = $"{PathConstants.UserGroup}";
            return _webApiClient.GetAsync<List<UserAccount>>(apiPath);
        }

        public Task<List<AdUserAccount>> GetAdUsers()
        {
            var apiPath = $"{PathConstants.ActiveDirectoryAccount}";
            return _webApiClient.GetAsync<List<AdUserAccount>>(apiPath);
        }

        public async Task<bool> DeleteRole(Guid roleId)
        {
            var apiPath = $"{PathConstants.GetRoles}/{roleId}";
            return await _webApiClient.DeleteAsync(apiPath);
        }
        public Task<bool> ResetPassword(string id)
        {
            // string.Format fills the ResetPassword template's placeholder with the id. The POST
            // has no body and its response is read as bool.
            string apiPath = string.Format(PathConstants.ResetPassword, id);
            return _webApiClient.PostAsync<bool>(apiPath);
        }

        public async Task<Guid> CreateUser(UserAccount user)
        {
            string apiPath = PathConstants.UserAccount;
            return await _webApiClient.PostAsync<Guid,UserAccount>(apiPath,user);
        }
        /// <summary>
        /// Sends a PATCH to the path taken from user.Id, whereas UpdateUser sends a PUT with a
        /// separately supplied id.
        /// </summary>
        public async Task<bool> UpdateUSer(UserAccount user)
        {
            string apiPath = PathConstants.UserAccount + "/" + user.Id;
            return await _webApiClient.PatchAsync(apiPath, user);
        }

        /// <summary>
        /// Wraps either the group list or an ErrorModel in a ResponseModel, so the caller can tell
        /// a returned error apart from a group list.
        /// </summary>
        public async Task<ResponseModel<List<ActiveDirectoryGroup>, ErrorModel>> GetActiveDirectoryGroup()
        {
            string apiPath = PathConstants.ActiveDirectoryGroup;
           return await _webApiClient.GetAsyncWithErrorResponse<List<ActiveDirectoryGroup>, ErrorModel>(apiPath);
        }

        /// <summary>
        /// Adds many groups in one POST to "add-many". DeleteActiveDirUserGroups likewise posts ids
        /// to "delete-many" instead of sending a DELETE.
        /// </summary>
        public async Task<bool> AddActiveDirectoryGroup(List<AddActiveDirectoryGroup> activeDirectoryGroups)
        {
            string apiPath = $"{PathConstants.UserGroup}/add-many";
            return await _webApiClient.PostAsync<List<AddActiveDirectoryGroup>>(apiPath, activeDirectoryGroups);
        }

        public async Task<List<ActiveDirUserGroup>> GetActiveDirUserGroups()
        {
            string apiPath = $"{PathConstants.UserGroup}";
            return await _webApiClient.GetAsync<List<ActiveDirUserGroup>>(apiPath);
        }

        public async Task<bool> DeleteActiveDirUserGroups(List<Guid> userGroupIds)
        {
            string apiPath = $"{PathConstants.UserGroup}/delete-many";
            return await _webApiClient.PostAsync(apiPath, userGroupIds);
        }

        /// <summary>
        /// The group's own Id selects the path, so it must be set before this is called.
        /// </summary>
        public async Task<bool> UpdateActiveDirUserGroup(ActiveDirUserGroup activeDirUserGroup)
        {
            string apiPath = $"{PathConstants.UserGroup}/{activeDirUserGroup.Id}";
            return await _webApiClient.PutAsync(apiPath, activeDirUserGroup);
        }
        /// <summary>
        /// Posts the whole BulkUser to the "bulk-add" sub-path of the user-account collection in
        /// one request.
        /// </summary>
        public async Task<bool> AddBulkUser(BulkUser v)
        {
            string apiPath = $"{PathConstants.UserAccount}/bulk-add";
            return await _webApiClient.PostAsync(apiPath, v);
        }

        public async Task<UserAccount> GetUserById(string Id)
        {
            string apiPath = $"{PathConstants.UserAccount}/{Id}";
            return await _webApiClient.GetAsync<UserAccount>(apiPath);
        }
        #endregion Public methods
    }
}
