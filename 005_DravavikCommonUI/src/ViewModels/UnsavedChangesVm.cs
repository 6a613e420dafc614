/*
 * Backs an unsaved-changes dialog: it shows a Content text and offers Save, Don't Save and Cancel
 * commands. Each command only raises OnAction with the matching ActionType and the view model as
 * sender, so whoever subscribes decides what actually happens. Each command is created on first
 * access and reused afterwards.
 */
using System;
using Prism.Commands;
using Prism.Mvvm;
using System.Windows.Input;

namespace Dravavik.Common.UI.ViewModels;

public class UnsavedChangesVm : BindableBase
{
    public enum ActionType
    {
        Save,
        DontSave,
        Cancel
    }

    /// <summary>
    /// Raised once per command execution; nothing happens if no handler is attached.
    /// </summary>
    public event EventHandler<UnsavedChangesVm.ActionType> OnAction;

    private string _content;
    public string Content
    {
        get => _content;
        set => SetProperty(ref _content, value);
    }

    private ICommand _cancelDialogCommand;

    public ICommand CancelDialogCommand =>
        _cancelDialogCommand ?? (_cancelDialogCommand = new DelegateCommand(ExecuteCancelCommand));

    private void ExecuteCancelCommand()
    {
        OnAction?.Invoke(this, ActionType.Cancel);
    }

    private ICommand _saveDialogCommand;

    public ICommand SaveDialogCommand =>
        _saveDialogCommand ?? (_saveDialogCommand = new DelegateCommand(ExecuteSaveCommand));

    private void ExecuteSaveCommand()
    {
        OnAction?.Invoke(this, ActionType.Save);
    }

    private ICommand _dontSaveDialogCommand;

    public ICommand DontSaveDialogCommand =>
        _dontSaveDialogCommand ?? (_dontSaveDialogCommand = new DelegateCommand(ExecuteDontSaveCommand));

    private void ExecuteDontSaveCommand()
    {
        OnAction?.Invoke(this, ActionType.DontSave);
    }
}
