/*
 * One step of a tour: the view to show, its order and its dwell time.
 */
using System;

namespace Dravavik.Common.Models
{
    public class TourItem
    {
        public int DwellTime { get; set; }
        public int Order { get; set; }
        public Guid ViewId { get; set; }
    }
}
