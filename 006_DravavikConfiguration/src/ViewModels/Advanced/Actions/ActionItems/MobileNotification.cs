/*
 * Edits a rule action that sends a mobile push notification, whose only content is a message body.
 * EditCommand loads the current Message into a reused email editor and shows it in a dialog. Apply
 * copies the editor's text back into Message and closes the dialog, while cancel resets the editor
 * and closes it. LoadModel takes the body from a saved action and registers it as the
 * change-tracking baseline, and GetModel returns it as a MobilePushNotificationActionModel. The
 * item is flagged in error while the message is empty or whitespace.
 */
using System.Windows;
using Prism.Commands;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;
using Action = Dravavik.Configuration.Models.Action;
using ActionModel = Dravavik.Configuration.Models.Rules.ActionModel;
using MobilePushNotificationActionModel = Dravavik.Configuration.Models.Rules.MobilePushNotificationActionModel;

namespace Dravavik.Configuration.ViewModels.Advanced.Actions.ActionItems
{
    /// <summary>
    /// Action item that sends a mobile push notification. The message is edited in the email
    /// editor dialog without recipients and subject (IsEmailEditor false) and copied here on apply.
    /// </summary>
    public class MobileNotification : ActionItemBase
    {
        private readonly IDialogService _dialogService;
        /// <summary>
        /// The editor content, created once and reused for every edit.
        /// </summary>
        private readonly EditEmailDialogVm _editMessageDialogVm;
        /// <summary>
        /// The dialog frame around the editor, which ShowDialog and HideDialog receive.
        /// </summary>
        private readonly DialogVm _editDialogVm;

        private Action _action;
        private string _message;

        private DelegateCommand _editCommand;
        private DelegateCommand _okDialogCommand;
        private DelegateCommand _cancelDialogCommand;

        public MobileNotification(IDialogService dialogService)
        {
            _dialogService = dialogService;

            Type = "MobilePushNotificationAction";
            Text = "Send Mobile Notification";

            // The editor's save and cancel are bound to this item's lazily created commands, so
            // the dialog frame below shares the same cancel instance.
            _editMessageDialogVm = new EditEmailDialogVm(false)
            {
                SaveCommand = OkDialogCommand,
                CancelCommand = CancelDialogCommand
            };

            _editDialogVm = new DialogVm
            {
                Margin = new Thickness(0, 50, 0, 0),
                Width = 900,
                Height = 500,
                ShowHeader = true,
                Content = _editMessageDialogVm,
                Header = "Edit Notification",
                CancelCommand = CancelDialogCommand,
                CancelCaptionKey = "cancel",
                OkCaptionKey = "apply"
            };
        }

        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        public DelegateCommand EditCommand => _editCommand ??= new DelegateCommand(ExecuteEditCommand);

        public DelegateCommand OkDialogCommand =>
            _okDialogCommand ??= new DelegateCommand(ExecuteOkDialogCommand, () => !string.IsNullOrWhiteSpace(_editMessageDialogVm.Message));

        public DelegateCommand CancelDialogCommand => _cancelDialogCommand ??= new DelegateCommand(ExecuteCancelDialogCommand);

        private void ExecuteEditCommand()
        {
            // Recipients and subject are passed empty, since only the body is used.
            _editMessageDialogVm.LoadModel(string.Empty, string.Empty, Message);
            _dialogService.ShowDialog(_editDialogVm);
        }

        private void ExecuteOkDialogCommand()
        {
            // Message changes only on apply; typing in the editor does not touch it until then.
            Message = _editMessageDialogVm.Message;
            SetError(string.IsNullOrWhiteSpace(Message), false);
            _dialogService.HideDialog(_editDialogVm);
        }

        private void ExecuteCancelDialogCommand()
        {
            // Cancel discards the editor's edits, and Message keeps its value.
            _editMessageDialogVm.Reset();
            _dialogService.HideDialog(_editDialogVm);
        }

        public override void LoadModel(Action action)
        {
            ClearRegistries();

            _action = action;
            // The saved body is the baseline, and Message counts as changed once it differs from
            // it.
            Message = action.Data.Body;
            var message = Message;
            RegisterProp(nameof(Message), () => Message != message);

            SetError(string.IsNullOrWhiteSpace(Message), false);
        }

        public override ActionModel GetModel()
        {
            return new ActionModel
            {
                Type = Type,
                Data = new MobilePushNotificationActionModel { Body = Message }
            };
        }

        public override void OnItemSelected()
        {
            // A newly chosen notification starts with an empty message and stays flagged in error
            // until a message is applied.
            Message = string.Empty;
            SetError(true, false);
        }

        public override void Reset()
        {
            // Only a dirty item that has a saved action is reloaded from that action's body.
            var dirty = IsDirty;
            base.Reset();
            if (dirty && _action != null) LoadModel(_action);
        }

        public override void Dispose()
        {
            // Clearing the action keeps a later Reset from reloading it.
            _action = null;
            base.Dispose();
        }
    }
}
