/*
 * Persisted shell state that holds a single LayoutInfo window layout.
 */
using System.Security.Cryptography;

namespace Dravavik.Common.Persistence
{
    public class ShellVmState
    {
        public LayoutInfo LayoutInfo { get; set; }
    }
}
