/*
 * Job actions numbered from 1, with display descriptions; Resume displays as Run Now.
 */
using System.ComponentModel;

namespace Dravavik.Configuration.Models
{
    public enum JobActionType
    {
        [Description("Cancel")]
        Cancel = 1,
        [Description("Retry")]
        Retry,
        [Description("Run Now")]
        Resume,
    }
}
