using Prism.Commands;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.ViewModels.Resources.Maps;

/// <summary>
/// The text editor of a sticky note or highlight, shown in a floating window over the map.
/// </summary>
public class EditTextFloatingVmContent : ChangeNotifier
{
    private string _noteText;
    private FloatingVm _floatingVm;

    public string Id { get; set; }
    public string Type { get; set; }
    public DelegateCommand<EditTextFloatingVmContent> SaveCommand { get; set; }

    /// <summary>
    /// Save is re-evaluated as the text changes (a note holds at most 100 characters).
    /// </summary>
    public string NoteText
    {
        get => _noteText;
        set => SetProperty(ref _noteText, value, () => SaveCommand?.RaiseCanExecuteChanged());
    }

    /// <summary>
    /// The one floating window that shows this editor.
    /// </summary>
    public FloatingVm GetFloatingVm() => _floatingVm ??= new FloatingVm { Content = this, Width = 300, Height = 200 };
}
