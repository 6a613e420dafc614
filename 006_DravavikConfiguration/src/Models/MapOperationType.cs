/*
 * Map operation modes: None, which is the default value, or SetHomePos.
 */
using System.Runtime.CompilerServices;

namespace Dravavik.Configuration.Models
{
    public enum MapOperationType
    {
        None,
        SetHomePos,
    }
}
