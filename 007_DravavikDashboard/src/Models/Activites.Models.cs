using System.Text.Json;
using System.Text.Json.Serialization;
using Dravavik.Common.Contracts;

namespace Dravavik.Dashboard.Models
{
    /// <summary>
    /// Represents the type of activity performed by a user
    /// within the system, used when mapping activity logs.
    /// </summary>
    public enum ActivityType
    {
        /// <summary>
        /// Members have implicit values from 0 upward, so inserting one renumbers the rest and
        /// shifts any stored or serialized number.
        /// </summary>
        Monitoring,
        Search,
        Configuration,
        Dashboard,
        Alarm
    }
}
