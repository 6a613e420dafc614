using System;
using System.Windows.Input;
using Prism.Commands;
using Prism.Regions;
using System.Windows.Controls;
using Dravavik.Common;
using System.Windows;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Bootstrapper.ViewModels
{
    public class CopyrightInfoVm : LocaleVm
    {
        string _content;

        public string Content
        {
            get { return _content; }
            set { SetProperty(ref _content, value); }
        }

        public event EventHandler OnAction;

        ICommand _cancelDialogCommand;
        public ICommand CancelDialogCommand => _cancelDialogCommand ?? (_cancelDialogCommand = new DelegateCommand(ExecuteCancelCommand));
        private void ExecuteCancelCommand()
        {
            // Raised with null event args; when there is no subscriber, nothing happens.
            OnAction?.Invoke(this, null);
        }
    }
}
