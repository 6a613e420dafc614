namespace Dravavik.Common.UI.ViewModels;

/// <summary>
/// Content of a message dialog: the text and the captions of its buttons.
/// </summary>
public class AlertVm : LocaleVm
{
    private string _content;
    public string Content
    {
        get => _content;
        set => SetProperty(ref _content, value);
    }

    public string OkContent { get; set; } = "Ok";
    public string CancelContent { get; set; } = "Cancel";
    public bool IsCancelVisible { get; set; } = true;
    public bool IsAddonButtonVisible { get; set; }
    public bool ShowWarningIcon { get; set; }
}
