using System.Windows.Input;
using Prism.Commands;

namespace Dravavik.Common.UI.ViewModels;

/// <summary>
/// A web page tile.
/// </summary>
public class BrowserResourceVm : ResourceVm
{
    private string _url;
    private DelegateCommand _reloadCommand;

    /// <summary>
    /// The page shown: the one set last, else the resource's link.
    /// </summary>
    public string Url
    {
        get => _url ?? ResourceModel?.UrlLink;
        set => SetProperty(ref _url, value);
    }

    /// <summary>
    /// Loads the page at <see cref="Url"/> again: the view's browser follows the Url binding.
    /// </summary>
    public ICommand ReloadCommand => _reloadCommand ??= new DelegateCommand(() => RaisePropertyChanged(nameof(Url)));
}
