using System;
using System.Collections.Generic;
using Dravavik.Common.Models;

namespace Dravavik.Configuration.Models
{
    /// <summary>
    /// resource payload
    /// </summary>
    public class UpdateResourceParam
    {
        /// <summary>
        /// resource id
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// resource name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// resource visibility
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// linked audio resource
        /// </summary>
        public List<LinkedResource> LinkedAudioResources { get; set; }

        /// <summary>
        /// resource shortcut number
        /// </summary>
        public long? ShortcutNumber { get; set; }
    }
}
