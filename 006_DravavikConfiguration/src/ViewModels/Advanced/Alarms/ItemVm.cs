using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.Advanced.Alarms;

/// <summary>
/// Selectable entry (id and name) of the alarm and action pick lists: cameras, procedures,
/// related resources, users, schedules.
/// </summary>
public class ItemVm : ChangeNotifier, ISupportLazyLoading
{
    private bool _isSelected;

    public string Id { get; set; }
    public string Name { get; set; }
    public bool IsMarked { get; set; }

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }
}
