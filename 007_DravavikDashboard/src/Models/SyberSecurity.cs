/*
 * Declares an empty internal class with no members, visible only within its assembly.
 */
using System.Net.Sockets;

namespace Dravavik.Dashboard.Models
{
    internal class SyberSecurity
    {
    }
}
