/*
 * Pairs a resource tree entry with an authorization view model, copying the item's selection state
 * into that model when OnSelectionChange runs and disposing the model together with the item.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.UserManagement.AuthorizationRules;

public class AuthTreeGroupItem : ResourceTreeGroupItem
{ 
}

public class AuthTreeItem : ResourceTreeItem
{
    private AuthTreeItemVm _authTreeItemVm;


    public AuthTreeItem(AuthTreeItemVm authTreeItemVm, ResourceModel resourceModel, ISystemLogger systemLogger, IResourceVmFactory resourceVmFactory) 
        : base(resourceModel, systemLogger, resourceVmFactory)
    {
        AuthTreeItemVm = authTreeItemVm;
    }

    public AuthTreeItemVm AuthTreeItemVm
    {
        get => _authTreeItemVm;
        set => SetProperty(ref _authTreeItemVm, value);
    }

    protected override void OnSelectionChange()
    {
        AuthTreeItemVm.IsSelected = this.IsSelected;
    }

    public override void Dispose()
    {
        base.Dispose();
        _authTreeItemVm?.Dispose();
        // Clearing the reference makes a repeated Dispose skip the view model through the null
        // check above instead of disposing it twice.
        AuthTreeItemVm = null;
    }

}
