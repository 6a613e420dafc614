/*
 * Holds a user's id with first and last names.
 */
namespace Dravavik.Common.Models
{
    public class User
    {
        public string FirstName { get ; set ; }
        public string LastName { get; set; }
        public string UserId { get; set; }
    }
}
