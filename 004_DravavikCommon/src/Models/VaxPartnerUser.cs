/*
 * Holds a partner user's id, first, middle and last names, and ExtraData text.
 */
namespace Dravavik.Common.Models
{
    public class VaxPartnerUser
    {
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// contains data in json string format
        /// </summary>
        public string ExtraData { get; set; }
        /// <summary>
        /// Joins the first and last names with one space and leaves out MiddleName. string.Format
        /// turns a null part into empty text, so a missing last name leaves a trailing space.
        /// </summary>
        public string Name { get { return string.Format("{0} {1}", FirstName, LastName); } }

    }
}
