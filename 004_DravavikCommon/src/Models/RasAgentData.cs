/*
 * Pairs a name with a RasAgentInfo value as one data item.
 */
using System.Security.Cryptography;

namespace Dravavik.Common.Models
{
    public class RasAgentData
    {

        public string Name { get; set; }
        public RasAgentInfo Data { get; set; }
    }
}
