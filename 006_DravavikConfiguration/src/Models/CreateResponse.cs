using System;

namespace Dravavik.Configuration.Models
{
    /// <summary>
    /// ApiResponse On Create
    /// </summary>
    public class CreateResponse
    {
        /// <summary>
        /// Response ID
        /// </summary>
        public Guid Id { get; set; }
    }
}
