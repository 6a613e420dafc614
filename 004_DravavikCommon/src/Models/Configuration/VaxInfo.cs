/*
 * Holds a single flag saying whether Vax is hidden.
 */
namespace Dravavik.Common.Models.Configuration
{
    public class VaxInfo
    {
        public bool Hide { get; set; }
    }
}
