/*
 * Pairs an audit user's id with a display name, both kept as strings.
 */
namespace Dravavik.Common.Models.Search
{
    public class AuditUser
    {
        public string UserId { get; set; }
        public string UserName { get; set; }

    }
}
