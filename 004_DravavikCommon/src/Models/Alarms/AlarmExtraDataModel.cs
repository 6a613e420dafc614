/*
 * Named group of alarm extra-data entries, where both members may be null.
 */
using System.Collections.Generic;

namespace Dravavik.Common.Models.Alarms
{
    public class AlarmExtraDataModel
    {
        public List<AlarmExtraData>? Data { get; set; }
        public string? Name { get; set; }
    }
}
