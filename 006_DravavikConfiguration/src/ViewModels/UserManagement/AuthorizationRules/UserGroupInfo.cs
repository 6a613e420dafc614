namespace Dravavik.Configuration.ViewModels.UserManagement.AuthorizationRules;

/// <summary>
/// Id and name of a user or directory group, listed in the group picker and assigned to a role.
/// </summary>
public class UserGroupInfo
{
    public string Id { get; set; }
    public string Name { get; set; }
}
