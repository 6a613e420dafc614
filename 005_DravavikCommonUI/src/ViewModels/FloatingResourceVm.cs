using System.Windows.Input;

namespace Dravavik.Common.UI.ViewModels;

/// <summary>
/// A slot that plays one resource view model in a floating panel, with a close button.
/// </summary>
public class FloatingResourceVm : LocaleVm
{
    public FloatingResourceVm(ResourceVm resourceVm)
    {
        ResourceVm = resourceVm;
    }

    public FloatingResourceVm(ResourceVm resourceVm, ICommand removeResourceCommand) : this(resourceVm)
    {
        RemoveResourceCommand = removeResourceCommand;
    }

    private ResourceVm _resourceVm;
    public ResourceVm ResourceVm
    {
        get => _resourceVm;
        set => SetProperty(ref _resourceVm, value);
    }

    private bool _canShowCloseIcon;
    public bool CanShowCloseIcon
    {
        get => _canShowCloseIcon;
        set => SetProperty(ref _canShowCloseIcon, value);
    }

    public ICommand RemoveResourceCommand { get; set; }

    /// <summary>
    /// Disposes the resource shown, leaving the slot empty.
    /// </summary>
    public void Reset()
    {
        var resourceVm = ResourceVm;
        ResourceVm = null;
        CanShowCloseIcon = false;
        resourceVm?.Dispose();
    }

    public void HidePlayer()
    {
        if (ResourceVm != null) ResourceVm.IsHidden = true;
    }

    public void ShowPlayer()
    {
        if (ResourceVm != null) ResourceVm.IsHidden = false;
    }

    public override void Dispose()
    {
        base.Dispose();
        ResourceVm?.Dispose();
    }
}
