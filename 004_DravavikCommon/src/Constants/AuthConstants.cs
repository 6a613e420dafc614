namespace Dravavik.Common.Constants
{
    /// <summary>
    /// Ids of the server's built-in user and roles.
    /// </summary>
    public static class AuthConstants
    {
        public const string AdminUserId = "00000000-0000-0000-0000-000000000001";
        public const string AdminRoleId = "00000000-0000-0000-0000-000000000001";
        public const string SupervisorRoleId = "00000000-0000-0000-0000-000000000002";
        public const string OperatorRoleId = "00000000-0000-0000-0000-000000000003";

        /// <summary>
        /// Roles that may use the client at all.
        /// </summary>
        public static readonly string[] AllowedUserRoles = [AdminRoleId, SupervisorRoleId, OperatorRoleId];

        /// <summary>
        /// Roles that may reach the configuration resources.
        /// </summary>
        public static readonly string[] AllowedSpecialRoles = [AdminRoleId, SupervisorRoleId];
    }
}
