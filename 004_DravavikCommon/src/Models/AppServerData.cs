/*
 * Pairs a name with an AppServer value as one data item.
 */
using System.Security.Cryptography;

namespace Dravavik.Common.Models
{
    public class AppServerData
    {

        public string Name { get; set; }

        public AppServer Data { get; set; }
    }
}
