namespace Dravavik.Common.Constants
{
    /// <summary>
    /// Keys and texts of the login and logout audit entries.
    /// </summary>
    public static class AuditLogConstants
    {
        public static class LoginAuditKeys
        {
            public const string Login = "Login";
            public const string Logout = "Logout";
        }

        public static class LoginEntrytype
        {
            public const string Login = "Login";
            public const string Logout = "Logout";
        }

        public static class LoginAuditOperationType
        {
            public const string Login = "Login";
            public const string Logout = "Logout";
        }

        public static class LoginUserAction
        {
            public const string LoginToTheApplication = "Logged in to the application";

            /// <summary>
            /// {0} user name, {1} days, {2} hours, {3} minutes of the session.
            /// </summary>
            public const string Logout = "{0} logged out after {1} days {2} hours {3} minutes";
        }
    }
}
