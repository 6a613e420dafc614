/*
 * Declares the asynchronous user administration contract, covering authentication modes and Active
 * Directory settings, emergency permissions, roles and their permissions, local user accounts, and
 * Active Directory groups and users. Most calls return a Task. They report success as a bool,
 * failure details as an ErrorModel, or data together with an error through a ResponseModel. The
 * two Base64 members are synchronous.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Configuration;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Contracts
{
    public interface IUserManagementService
    {
        Task<List<AuthenticationMode>> GetAuthenticationService();

        Task<bool> SaveActiveDirectorySetting(ActiveDirectory activeDirectory);

        Task<bool> UpdateActiveDirectorySetting(ActiveDirectory activeDirectory);

        Task<EmergencyAuthPermission> GetEmergencyAuthPermission();

        Task<bool> UpdateEmergencyAuthPermission(EmergencyAuthPermission emergencyAuth);

        Task<List<AuthorizationRole>> GetAuthorizationRoles();

        Task<ErrorModel> VerifyActiveDirectorySetting(ActiveDirectory activeDirectory);

        Task<bool> ActivateAuthService(string Id);

        Task<ActiveDirectory> GetActiveDirectorySetting();

        String Base64Decode(string password);

        /// <summary>
        /// Base64Decode takes one string while Base64Encode takes a username and a password, so by
        /// signature the two are not simple inverses of each other.
        /// </summary>
        String Base64Encode(string username, string password);

        Task<List<UserAccount>> LoadUserAccounts();

        Task<bool> DeleteUser(string userId);

        Task<bool> DeleteBulkUsers(BulkOperation<DeleteServerBulkRequest> bulkOperation);

        Task<List<PermissionFeature>> GetPermissionFeature();

        Task<AuthorizationRole> GetUserPermission(Guid roleId);

        Task<ErrorModel> UpdateRolePermission(UpdateAuthRole authorizationRole, Guid roleId);

        Task<ResponseModel<AuthResponse, ErrorModel>> AddRolePermission(UpdateAuthRole authorizationRole);

        Task<List<UserGroup>> GetUserGroup();

        Task<bool> DeleteRole(Guid roleId);

        Task<ResponseModel<AuthResponse, ErrorModel>> AddNewUser(UserAccount userAccount);

        /// <summary>
        /// UpdateUser takes the user id as a separate argument, while UpdateUSer below takes only
        /// the account; the two names differ only in letter case.
        /// </summary>
        Task<bool> UpdateUser(UserAccount account, string userId);

        Task<bool> ResetPassword(string id);

        /// <summary>
        /// CreateUser returns the new Guid directly, while AddNewUser above returns a ResponseModel
        /// carrying either an AuthResponse or an ErrorModel.
        /// </summary>
        Task<Guid> CreateUser(UserAccount user);

        Task<bool> UpdateUSer(UserAccount user);

        Task<ResponseModel<List<ActiveDirectoryGroup>, ErrorModel>> GetActiveDirectoryGroup();

        Task<bool> AddActiveDirectoryGroup(List<AddActiveDirectoryGroup> activeDirectoryGroups);

        Task<List<ActiveDirUserGroup>> GetActiveDirUserGroups();

        Task<bool> DeleteActiveDirUserGroups(List<Guid> userGroupIds);

        Task<bool> UpdateActiveDirUserGroup(ActiveDirUserGroup activeDirUserGroup);

        Task<bool> AddBulkUser(BulkUser v);

        Task<UserAccount> GetUserById(string Id);

        Task<List<AdUserAccount>> GetAdUsers();
    }
}
