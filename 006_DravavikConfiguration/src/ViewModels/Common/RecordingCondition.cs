/*
 * Holds one recording event condition with its name and a delete command whose parameter is the
 * condition itself. These are plain auto-properties, so setting them raises no change
 * notification.
 */
using Prism.Commands;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.Common
{
    public class RecordingCondition : ChangeNotifier
    {
        #region ctor
        public RecordingCondition()
        {
        }

        #endregion ctor

        #region Public property
        public DelegateCommand<RecordingCondition> DeleteEventConditionCommand { get; set; }
        public EventCondition EventRecordingCondition { get; set; }

        public string Name { get; set; }

        #endregion Public property
    }
}
