using System.Windows;
using System.Windows.Input;

namespace Dravavik.Common.UI.ViewModels;

/// <summary>
/// What a dialog shows and how: the content view model, its header and the OK and Cancel
/// commands. Shown and hidden through IDialogService; DialogsContainer draws it.
/// </summary>
public class DialogVm : LocaleVm
{
    private object _header;
    public object Header
    {
        get => _header;
        set => SetProperty(ref _header, value);
    }

    private object _content;
    public object Content
    {
        get => _content;
        set => SetProperty(ref _content, value);
    }

    private ICommand _okCommand;
    public ICommand OkCommand
    {
        get => _okCommand;
        set => SetProperty(ref _okCommand, value);
    }

    private ICommand _cancelCommand;
    public ICommand CancelCommand
    {
        get => _cancelCommand;
        set => SetProperty(ref _cancelCommand, value);
    }

    public double Width { get; set; } = double.NaN;
    public double Height { get; set; } = double.NaN;
    public Thickness Margin { get; set; }
    public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Top;

    private bool _showHeader = true;
    public bool ShowHeader
    {
        get => _showHeader;
        set => SetProperty(ref _showHeader, value);
    }

    /// <summary>
    /// The dialog's own OK and Cancel buttons; content that brings its buttons (AlertVm) leaves them off.
    /// </summary>
    private bool _showActionButtons;
    public bool ShowActionButtons
    {
        get => _showActionButtons;
        set => SetProperty(ref _showActionButtons, value);
    }

    private bool _showCancelButton = true;
    public bool ShowCancelButton
    {
        get => _showCancelButton;
        set => SetProperty(ref _showCancelButton, value);
    }

    /// <summary>Locale keys of the two button captions.</summary>
    public string OkCaptionKey { get; set; } = "ok";
    public string CancelCaptionKey { get; set; } = "cancel";

    /// <summary>
    /// Global dialogs are drawn by the shell over the whole window.
    /// </summary>
    public bool IsGlobal { get; set; } = true;

    /// <summary>
    /// An opaque dialog hides what lies beneath it instead of dimming it.
    /// </summary>
    public bool IsOpaque { get; set; }
}
