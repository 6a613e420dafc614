/*
 * User record with identity, names, email, credentials and role IDs. AuthorizationRoleId holds its
 * role IDs as a single string, unlike the array on AssignToPayLoad.
 */
namespace Dravavik.Common.Models.Alarms
{
    public class AssignToPayLoad
    {
        public string[] AuthorizationRoleIds { get; set; }
        public Credentials Credentials { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string Id { get; set; }
        public string LastName { get; set; }
        public string UserName { get; set; }
    }
    public class AuthorizationRoleId
    {
        public string AuthorizationRoleIds { get; set; }
    }
}
