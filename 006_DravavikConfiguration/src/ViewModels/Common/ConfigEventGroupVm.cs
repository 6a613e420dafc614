/*
 * Groups events for configuration; its reset passes down to each item in the inherited EventList
 * and leaves this object's own resource list and selection untouched.
 */
using Dravavik.Common.Models.Search;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.ViewModels.Common
{
    public class ConfigEventGroupVm : ConfigEventVm
    {
        #region ctor
        public ConfigEventGroupVm(EventModel? model) : base(model)
        {
        }

        public ConfigEventGroupVm() : this(null)
        {
        }

        public override void ResetState()
        {
            EventList.ForEach(v => v.ResetState());
        }
        #endregion ctor
    }
}
