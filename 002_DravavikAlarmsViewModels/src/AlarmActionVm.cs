/*
 * Wraps one alarm Action for display, copying its name and Id and setting four flags from whether
 * any step carries a particular constant Id. Only the first attached document, if any, fills the
 * file fields. All of these values are computed once in the constructor, and their setters raise
 * no change notification. Only IsAcknowledged changes at run time, and it drives AllowCloseAlarm.
 */
using System.Linq;
using Prism.Commands;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Alarms;
using Action = Dravavik.Common.Models.Action;

namespace Dravavik.Alarms.ViewModels
{
    public class AlarmActionVm : LocaleVm
    {
        private readonly Action _action;
        private bool _isAcknowledged;

        public AlarmActionVm(Action action)
        {
            _action = action;
            // Runs only once, so later changes to the Action are not reflected here.
            Process();
        }

        private void Process()
        {
            ActionName = _action.ActionName;
            Id = _action.Id;
            // With null or empty Steps all four flags stay false, so AllowCloseAlarm is true
            // without acknowledgement.
            if (_action.Steps != null && _action.Steps.Any())
            {
                IsAckMandatory = _action.Steps.Any(v => v.Id == AlarmConstants.AckMandatoryId);
                IsCommentMandatory = _action.Steps.Any(v => v.Id == AlarmConstants.CommentMandatoryId);
                CanShowNextAction = _action.Steps.Any(v => v.Id == AlarmConstants.CanShowNextActionId);
                IsAttachmentAllowed = _action.Steps.Any(v => v.Id == AlarmConstants.AttachmentAllowedId);
            }
            var file = _action.Documents?.FirstOrDefault();
            if (file != null)
            {
                FileId = file.Id;
                FileDisplayName = file.DocumentName;
                FileSize = file.DocumentSize;
            }
        }

        /// <summary>
        /// Leaves the acknowledged value unchanged and only re-announces it, so bindings read it
        /// again.
        /// </summary>
        public void Reset()
        {
            this.RaisePropertyChanged(nameof(IsAcknowledged));
        }

        public string ActionName { get; set; }
        public string Id { get; set; }
        public bool IsAckMandatory { get; set; }
        public bool IsCommentMandatory { get; set; }
        public bool CanShowNextAction { get; set; }
        public bool IsAttachmentAllowed { get; set; }

        public string FileId { get; set; }
        public string FileDisplayName { get; set; }

        public string FileSize { get; set; }

        public bool IsAcknowledged
        {
            get => _isAcknowledged;
            set
            {
                SetProperty(ref _isAcknowledged, value);
                // AllowCloseAlarm is computed from this value, so its bindings must be notified as
                // well.
                this.RaisePropertyChanged(nameof(AllowCloseAlarm));
            }
        }

        public DelegateCommand<AlarmActionVm> OpenCommentCommand { get; set; }
        public DelegateCommand<AlarmActionVm> DownloadProcedureCommand { get; set; }
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this is true when there is no ack, comment or
        /// attachment step, or once acknowledged; e.g. IsCommentMandatory true and not acknowledged
        /// gives false.
        /// </summary>
        public bool AllowCloseAlarm => !IsAckMandatory && !IsCommentMandatory && !IsAttachmentAllowed || IsAcknowledged;
    }
}
