using System.Windows.Input;

namespace Dravavik.Common.UI.ViewModels;

/// <summary>
/// Content of an error dialog: the message, whether the warning triangle shows, and its one
/// button.
/// </summary>
public class AlertErrorVm : LocaleVm
{
    private string _content;
    public string Content
    {
        get => _content;
        set => SetProperty(ref _content, value);
    }

    public bool ShowErrorTriangle { get; set; }

    public ICommand OkCommand { get; set; }
}
