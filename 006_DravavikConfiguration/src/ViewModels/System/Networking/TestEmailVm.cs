/*
 * Backs a test-email form with bindable recipient, subject and body, and hands sending to a
 * command supplied by the caller, enabled only while the recipient passes the address check.
 */
using System.Windows.Input;

using Prism.Commands;

using Dravavik.Common.Helpers;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.SystemSettings.Networking;

public class TestEmailVm : ChangeNotifier
{
    private ICommand? _applyCommand;
    private string _to;

    public string To
    {
        get => _to;
        set => SetProperty(ref _to, value);
    }

    private string _subject = "Test Email from Dravavik.";

    public string Subject
    {
        get => _subject;
        set => SetProperty(ref _subject, value);
    }

    private string _body = @"Hello,

This is a test email to verify email configuration.

Dravavik";

    public string Body
    {
        get => _body;
        set => SetProperty(ref _body, value);
    }

    public ICommand? CancelCommand { get; set; }
    private ICommand? _sendMailCommand { get; set; }

    public TestEmailVm(ICommand? sendMailCommand)
    {
        _sendMailCommand = sendMailCommand;
    }

    /// <summary>
    /// Built once on first access; ObservesProperty re-runs the address check whenever To changes.
    /// </summary>
    public ICommand? ApplyCommand => _applyCommand ??= new DelegateCommand(ExecuteTApplyCommand, () => To.IsValidEmailAddress())
        .ObservesProperty(() => To);

    private void ExecuteTApplyCommand()
    {
        // Subject and Body are not passed; the injected command receives only null.
        _sendMailCommand?.Execute(null);
    }

    internal void Refresh()
    {
        // Resets only the recipient; Subject and Body keep their current text.
        To = string.Empty;
    }
}
