/*
 * Holds one user account for display: LoadModel keeps the given UserAccount and copies its id,
 * username, names and description into the inherited detail fields, while both commands take a
 * SelectableVm<UserInfoVm> argument.
 */
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;

using Prism.Commands;

using Dravavik.Common.Models.App;

namespace Dravavik.Configuration.ViewModels.UserManagement.UserManager.User;

public class UserInfoVm : BaseUserDetailVm, ISupportLazyLoading
{
    public DelegateCommand<SelectableVm<UserInfoVm>> DeleteUserCommand { get; set; }

    public DelegateCommand<SelectableVm<UserInfoVm>> SelectedUserCommand { get; set; }

    public bool IsMarked { get; set; }

    public UserAccount UserAccount { get; set; }

    /// <summary>
    /// Both v and v.Credentials must be non-null, since each is dereferenced; Description lands in
    /// Remarks.
    /// </summary>
    internal void LoadModel(UserAccount v)
    {
        UserAccount = v;
        Id = v.Id;
        UserName = v.Credentials.Username;
        FirstName = v.FirstName;
        LastName = v.LastName;
        Remarks = v.Description;
    }
}
