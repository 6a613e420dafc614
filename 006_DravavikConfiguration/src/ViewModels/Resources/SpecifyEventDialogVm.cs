using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.ViewModels.Common;

namespace Dravavik.Configuration.ViewModels.Resources
{
    /// <summary>
    /// The specify-events dialog of a recording plan: the event picker (DravavikEventVm) loaded with
    /// the plan's event conditions, which hands the picked ones back as a SpecifyEventModel. Apply,
    /// apply-and-close and the maximum-limit command come from the owner.
    /// </summary>
    public class SpecifyEventDialogVm : DravavikEventVm
    {
        public SpecifyEventDialogVm(IEventService eventService, IResourceService resourceService, bool isRuleSetting)
            : base(eventService, resourceService)
        {
            IsRuleSetting = isRuleSetting;
        }

        /// <summary>
        /// Loads the events to pick from; run before Load.
        /// </summary>
        public Task InitSpecifyEvent(bool vasConfig, bool isRuleAlarm) => InitDravavikEvent(vasConfig, isRuleAlarm);

        public void Load(SpecifyEventModel model) => LoadEvent(model);

        public SpecifyEventModel GetModel() => new() { EventConditions = GetRuleConditions() };
    }
}
