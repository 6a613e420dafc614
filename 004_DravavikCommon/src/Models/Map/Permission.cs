namespace Dravavik.Common.Models.Map
{
    /// <summary>
    /// Represents user view permission details the map.
    /// </summary>
    public class Permission
    {
        /// <summary>
        /// Gets or sets a value indicating whether viewing resources is allowed.
        /// </summary>
        public string ViewResource { get; set; }
    }
}
