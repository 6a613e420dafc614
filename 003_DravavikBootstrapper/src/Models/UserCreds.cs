/*
 * Plain data holder grouping a user name, password and server name.
 */
namespace Dravavik.Bootstrapper.Models
{
    public class UserCreds
    {
        public string UserName
        { get; set; }
        public string Password
        { get; set; }
        public string ServerName
        { get; set; }
    }
}
