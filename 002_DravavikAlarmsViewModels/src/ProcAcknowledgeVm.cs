/*
 * Raises OnAck with an acknowledgement comment. The command stays disabled until Comment holds
 * non-blank text, and each change to Comment rechecks it.
 */
using System;
using Prism.Commands;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Alarms.ViewModels
{
    public class ProcAcknowledgeVm : LocaleVm
    {
        private DelegateCommand<string> _acknowledgeProcCommand;
        public DelegateCommand<string> AcknowledgeProcCommand => _acknowledgeProcCommand ??= new DelegateCommand<string>(ExecuteAcknowledgeProcCommand, _ => !string.IsNullOrWhiteSpace(Comment));
        private string _comment;

        public event EventHandler<string> OnAck;

        void ExecuteAcknowledgeProcCommand(string comment)
        {
            // Sends the command parameter as the text, not the Comment property.
            OnAck?.Invoke(this, comment);
        }

        public string Comment
        {
            get => _comment;
            set
            {
                SetProperty(ref _comment, value);
                AcknowledgeProcCommand.RaiseCanExecuteChanged();
            }
        }

        private string _header;
        public string Header
        {
            get => _header;
            set => SetProperty(ref _header, value);
        }
    }
}
