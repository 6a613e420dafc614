/*
 * Holds one ResourceModel for each of two screens, with no behaviour.
 */
using Dravavik.Common.Models;

namespace Dravavik.Alarms.ViewModels
{
    public class AlarmDetailState
    {
        public ResourceModel ResourceModelScreen1 { get; set; }
        public ResourceModel ResourceModelScreen2 { get; set; }
    }
}
