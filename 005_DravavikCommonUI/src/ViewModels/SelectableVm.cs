using Dravavik.Common.UI.Contracts;

namespace Dravavik.Common.UI.ViewModels;

/// <summary>
/// An item of a pick list together with its selection state.
/// </summary>
public class SelectableVm<T> : LocaleVm, ISupportLazyLoading
{
    public SelectableVm(T item)
    {
        Item = item;
    }

    public T Item { get; set; }

    private bool _isSelected;
    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    public bool IsMarked { get; set; }

    /// <summary>
    /// A new wrapper of the same item, with the same selection.
    /// </summary>
    public SelectableVm<T> Clone() => new SelectableVm<T>(Item) { IsSelected = IsSelected };
}
