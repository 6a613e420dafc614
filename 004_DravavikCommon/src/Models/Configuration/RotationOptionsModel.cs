/*
 * A set of offered rotation choices (degree values and mode names) and a chosen rotation, whose
 * degree and mode may each be absent.
 */
namespace Dravavik.Common.Models.Configuration
{
    using System.Collections.Generic;

    public class RotationOptionsModel
    {
        public List<int> DegreeList { get; set; }

        public List<string> Modes { get; set; }
    }

    public class RotationModel
    {
        public int? Degree { get; set; }

        public string Mode { get; set; }
    }
}
