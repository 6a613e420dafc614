/*
 * Plain id and name pair for one role, listed and filtered by RoleDialogVm.
 */
using System;
namespace Dravavik.Configuration.ViewModels.UserManagement.AuthorizationRules;

public class RoleInfo
{
    #region Public Properties

    public Guid Id { get; set; }
    public string Name { get; set; }

    #endregion Public Properties
}
