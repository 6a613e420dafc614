namespace Dravavik.Dashboard.ViewModels.CyberSecurity.Health
{
    /// <summary>
    /// The payloads (first ExtraData value, JSON) of the security alert events that the users tab
    /// lists.
    /// </summary>
    public class GroupsCardVm
    {
        /// <summary>
        /// DefaultUserPasswordAlert: the users that still have the default password.
        /// </summary>
        public class PasswordAlertInfo
        {
            public List<PasswordAlertUser> Data { get; set; }
        }

        public class PasswordAlertUser
        {
            public string Id { get; set; }
            public string UserName { get; set; }
            public List<string> AssignedRole { get; set; } = new List<string>();
        }

        /// <summary>
        /// DuplicateLoginAlert: users signed in more than once.
        /// </summary>
        public class DuplicateUserData
        {
            public DuplicateUsersData Data { get; set; }
        }

        public class DuplicateUsersData
        {
            public List<DuplicateUser> DuplicateUsers { get; set; } = new List<DuplicateUser>();
        }

        public class DuplicateUser
        {
            public string AssignedRole { get; set; }
            public string Remarks { get; set; }
            public List<UserAuditDetail> UsersAuditDetails { get; set; } = new List<UserAuditDetail>();
        }

        public class UserAuditDetail
        {
            public string UserID { get; set; }
            public string UserName { get; set; }
        }

        /// <summary>
        /// LoginFailAlert: failed logins of one user.
        /// </summary>
        public class LoginFailAlertModel
        {
            public LoginFailData Data { get; set; }
        }

        public class LoginFailData
        {
            public string Id { get; set; }
            public string UserName { get; set; }
            public string ClientHostName { get; set; }
            public List<ActionDetail> LoginFailDetails { get; set; } = new List<ActionDetail>();
        }

        public class ActionDetail
        {
            public DateTime ActionDateTime { get; set; }
        }

        /// <summary>
        /// AccessViolationAlert: access-list violations of one user.
        /// </summary>
        public class AccessViolationModel
        {
            public AccessViolationData Data { get; set; }
        }

        public class AccessViolationData
        {
            public string Id { get; set; }
            public string UserName { get; set; }
            public List<string> AssignedRole { get; set; } = new List<string>();
            public string ClientIPAddress { get; set; }
            public string ClientHostName { get; set; }
            public int AccessViolationCount { get; set; }
            public List<ActionDetail> AccessViolationDetails { get; set; } = new List<ActionDetail>();
        }
    }
}
