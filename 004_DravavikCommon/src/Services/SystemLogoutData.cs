/*
 * JSON payload of a force-logout notification; AuthService compares Data.UserSessionID with the
 * current session.
 */
namespace  Dravavik.Common.Services
{
    public class SystemLogoutData
    {
        public string Name { get; set; }
        public SessionInfo Data { get; set; }
    }

    public class SessionInfo
    {
        public string IP { get; set; }
        public string UserSessionID { get; set; }
    }
}
