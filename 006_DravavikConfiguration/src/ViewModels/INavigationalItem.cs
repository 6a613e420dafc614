using System;
using Prism.Commands;

namespace Dravavik.Configuration.ViewModels
{
    /// <summary>
    /// An item of the list of a NavigationBaseVm page: selectable, identified by its Id, and removed
    /// through the page's RemoveItemCommand.
    /// </summary>
    public interface INavigationalItem
    {
        Guid Id { get; set; }
        bool IsSelected { get; set; }
        DelegateCommand<INavigationalItem> RemoveItemCommand { get; set; }
        DelegateCommand<INavigationalItem> RemoveItemMouseHoverCommand { get; set; }
    }
}
