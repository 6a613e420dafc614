/*
 * Edits a rule action that sends an email with recipients, subject and message. The three values
 * are not edited in place. EditCommand copies them into a shared EditEmailDialogVm shown inside a
 * DialogVm. The OK command copies the dialog's values back and recomputes the error flag, while
 * Cancel discards them. LoadModel joins the stored recipient list into one comma-separated string,
 * and GetModel splits it back into a list.
 */
using System.Windows;
using Prism.Commands;
using Dravavik.Common.Helpers;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Models;
using Action = Dravavik.Configuration.Models.Action;
using ActionModel = Dravavik.Configuration.Models.Rules.ActionModel;
using SendEmailActionModel = Dravavik.Configuration.Models.Rules.SendEmailActionModel;

namespace Dravavik.Configuration.ViewModels.Advanced.Actions.ActionItems
{
    public class SendEmail : ActionItemBase
    {
        #region fields

        private readonly IDialogService _dialogService;

        /// <summary>
        /// Created once and reused for every edit; ExecuteEditCommand reloads it each time before
        /// it is shown.
        /// </summary>
        private readonly EditEmailDialogVm _editEmailDialogVm;
        private readonly DialogVm _editDialogVm;

        private Action _action;

        private string _recipients;
        private string _subject;
        private string _message;

        private DelegateCommand _editCommand;
        private DelegateCommand _okDialogCommand;
        private DelegateCommand _cancelDialogCommand;

        #endregion
        #region constructors

        public SendEmail(IDialogService dialogService)
        {
            _dialogService = dialogService;

            Type = "SendEmailAction";
            Text = "Send An Email";

            // Reading OkDialogCommand and CancelDialogCommand here creates them lazily, so the
            // dialog and this item share the same command instances.
            _editEmailDialogVm = new EditEmailDialogVm(true)
            {
                SaveCommand = OkDialogCommand,
                CancelCommand = CancelDialogCommand
            };

            _editDialogVm = new DialogVm
            {
                Margin = new Thickness(0, 50, 0, 0),
                Width = 900,
                Height = 650,
                ShowHeader = true,
                Content = _editEmailDialogVm,
                Header = "Edit Email",
                CancelCommand = CancelDialogCommand,
                CancelCaptionKey = "cancel",
                OkCaptionKey = "apply"
            };
        }

        #endregion
        #region public properties

        public string Recipients
        {
            get => _recipients;
            set => SetProperty(ref _recipients, value);
        }

        public string Subject
        {
            get => _subject;
            set => SetProperty(ref _subject, value);
        }

        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        public DelegateCommand EditCommand => _editCommand ?? (_editCommand = new DelegateCommand(ExecuteEditCommand));

        public DelegateCommand OkDialogCommand => _okDialogCommand ??
                                                  (_okDialogCommand = new DelegateCommand(ExecuteOkDialogCommand, CanExecuteOkDialog));

        public DelegateCommand CancelDialogCommand => _cancelDialogCommand ??
                                                      (_cancelDialogCommand =
                                                          new DelegateCommand(ExecuteCancelDialogCommand));

        #endregion
        #region private methods

        private bool CanExecuteOkDialog()
        {
            // OK is allowed only when all three dialog fields are non-blank and every recipient is
            // a valid address.
            return !string.IsNullOrWhiteSpace(_editEmailDialogVm.Message)
                   && !string.IsNullOrWhiteSpace(_editEmailDialogVm.Subject)
                   && !string.IsNullOrWhiteSpace(_editEmailDialogVm.Recipients)
                   && ValidateEmailRecipients(_editEmailDialogVm.Recipients);
        }

        private bool ValidateEmailRecipients(string recipients)
        {
            return recipients.Split(',', StringSplitOptions.RemoveEmptyEntries)
                .All(s => s.IsValidEmailAddress());
        }

        private bool ValidateError()
        {
            // Returns true when all three values are non-blank, so callers negate it for SetError.
            // Address format is not checked here.
            return !string.IsNullOrWhiteSpace(Message) && !string.IsNullOrWhiteSpace(Subject) && !string.IsNullOrWhiteSpace(Recipients);
        }

        private void ExecuteEditCommand()
        {
            // Seeds the dialog with the item's current values, so each edit starts from what the
            // item holds.
            _editEmailDialogVm.LoadModel(Recipients, Subject, Message);
            _dialogService.ShowDialog(_editDialogVm);
        }

        private void ExecuteOkDialogCommand()
        {
            Recipients = _editEmailDialogVm.Recipients;
            Subject = _editEmailDialogVm.Subject;
            Message = _editEmailDialogVm.Message;

            // The properties are set before the error flag is recomputed, so the check sees the
            // new values.
            SetError(!ValidateError(), false);

            _dialogService.HideDialog(_editDialogVm);
        }

        private void ExecuteCancelDialogCommand()
        {
            // Only the dialog model is reset; the item's own values stay as they were.
            _editEmailDialogVm.Reset();

            _dialogService.HideDialog(_editDialogVm);
        }

        #endregion
        #region public methods

        public override void LoadModel(Action action)
        {
            ClearRegistries();

            _action = action;
            Recipients = string.Join(',', action.Data.To);
            Subject = action.Data.Subject;
            Message = action.Data.Body;
            // Registered after the properties are set, so the loaded values become the baseline
            // for dirty tracking.
            RegisterChanges();

            SetError(!ValidateError(), false);
        }

        public override ActionModel GetModel()
        {
            // Splits Recipients on commas and drops empty entries, reversing the join done in
            // LoadModel.
            return new ActionModel
            {
                Type = Type,
                Data = new SendEmailActionModel
                {
                    To = Recipients.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList(),
                    Subject = Subject,
                    Body = Message
                }
            };
        }

        private void RegisterChanges()
        {
            var to = Recipients;
            var sub = Subject;
            var mes = Message;

            RegisterProp(nameof(Recipients), () => Recipients != to);
            RegisterProp(nameof(Subject), () => Subject != sub);
            RegisterProp(nameof(Message), () => Message != mes);
        }

        public override void OnItemSelected()
        {
            // Selecting the item starts a blank email, which the error check then flags.
            Recipients = string.Empty;
            Subject = string.Empty;
            Message = string.Empty;

            SetError(!ValidateError(), false);
        }

        public override void Reset()
        {
            // IsDirty is read before base.Reset runs. Afterwards, a dirty item that has a loaded
            // action is reloaded from it, which also registers its baseline again.
            var dirty = IsDirty;
            base.Reset();
            if (dirty && _action != null) LoadModel(_action);
        }

        public override void Dispose()
        {
            _action = null;
            base.Dispose();
        }

        #endregion
    }
}
