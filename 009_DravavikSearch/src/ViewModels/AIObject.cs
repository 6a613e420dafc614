/*
 * Holds one selectable object type for the AI filter: an internal name, localized display text, an
 * icon key and a selection flag, each raising change notification through SetProperty.
 */
using Prism.Mvvm;

namespace Dravavik.Search.ViewModels;

public class AIObject: BindableBase
{
    private string _name;
    private string _displayName;
    private string _iconKey;
    private bool _isSelected;

    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }

    public string DisplayName
    {
        get => _displayName;
        set => SetProperty(ref _displayName, value);
    }

    public string IconKey
    {
        get => _iconKey;
        set => SetProperty(ref _iconKey, value);
    }

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }
}
