/*
 * Collects a reason for closing an alarm and reports it through OnAck. Reason codes 1 and 2 map to
 * fixed texts, and any other code sends the command parameter as the reason. The close command is
 * enabled for codes 1 or 2, or for 3 once Comment holds non-blank text.
 */
using System;
using Prism.Commands;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Alarms.ViewModels
{
    public class CloseAlarmVm : LocaleVm
    {
        private DelegateCommand<string> _closeAlarmCommand;
        public DelegateCommand<string> CloseAlarmCommand => _closeAlarmCommand ??= new DelegateCommand<string>(ExecuteCloseAlarmCommand, _ => CanCloseExecute());
        private DelegateCommand<string> _reasonSelectionCommand;
        public DelegateCommand<string> ReasonSelectionCommand => _reasonSelectionCommand ??= new DelegateCommand<string>(ExecuteReasonSelectionCommand);
        /// <summary>
        /// Starts at 1, so closing is enabled before any reason is chosen.
        /// </summary>
        private int _reason = 1;
        private const string EventHandled = "Event Handled";
        private const string FalseAlarm = "False Alarm";


        private void ExecuteReasonSelectionCommand(string r)
        {
            // A non-numeric parameter throws here, and a null one gives 0, which disables closing.
            Reason = Convert.ToInt32(r);
            CloseAlarmCommand.RaiseCanExecuteChanged();
        }
        private bool CanCloseExecute()
        {
           // && binds tighter than ||; e.g. Reason 3 with a blank Comment, or Reason 4, gives
           // false.
           return Reason == 1 || Reason == 2 || Reason == 3 && !string.IsNullOrWhiteSpace(Comment);
        }

        public event EventHandler<string> OnAck;
        
        void ExecuteCloseAlarmCommand(string comment)
        {
            var reason = Reason switch
            {
                1 => EventHandled,
                2 => FalseAlarm,
                _ => comment
            };
            OnAck?.Invoke(this, reason);
        }
        public int Reason
        {
            get => _reason;
            set => SetProperty(ref _reason, value);
        }

        private string _comment;
        public string Comment
        {
            get => _comment;
            set
            {
                SetProperty(ref _comment, value);
                CloseAlarmCommand.RaiseCanExecuteChanged();
            }
        }

        private string _header;
        public string Header
        {
            get => _header;
            set => SetProperty(ref _header, value);
        }

        public void Reset()
        {
            // Reason keeps its last value.
            Comment = string.Empty;
        }
    }
   
}
