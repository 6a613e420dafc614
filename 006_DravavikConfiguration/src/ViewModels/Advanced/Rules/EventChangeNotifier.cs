/*
 * Tracks changes and an error state for a collection of rule event condition view models.
 * LoadModel must run first: it keeps the collection, hooks its CollectionChanged event and
 * registers it with the base ChangeNotifier. After that, every add or remove sets the error flag
 * when the collection is empty. Dispose detaches the handler and calls RegisterCollection again
 * with true before base disposal.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.Advanced.Rules
{
    public class EventChangeNotifier : ChangeNotifier
    {
        private ObservableCollection<RuleEventConditionVm> _ruleEventVms;

        /// <summary>
        /// Calling this before LoadModel throws, because _ruleEventVms is still null.
        /// </summary>
        public override void Dispose()
        {
            _ruleEventVms.CollectionChanged -= RuleEventVms_CollectionChanged;

            RegisterCollection(_ruleEventVms, true);

            base.Dispose();
        }

        public void LoadModel(ObservableCollection<RuleEventConditionVm> ruleEventVms)
        {
            _ruleEventVms = ruleEventVms;

            ruleEventVms.CollectionChanged += RuleEventVms_CollectionChanged;

            RegisterProp();
        }

        public void Reset()
        {
            ResetChangeStatus();
            SetError(false, false);
        }

        public void ValidateError()
        {
            // This runs the same check as the collection handler but on demand: an empty list
            // gives SetError(true, false).
            SetError(!_ruleEventVms.Any(), false);
        }

        private void RegisterProp()
        {
            RegisterCollection(_ruleEventVms, false);
        }

        private void RuleEventVms_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SetError(!_ruleEventVms.Any(), false);
        }
    }
}
