namespace Dravavik.Common.Models.App;

/// <summary>
/// A user of the server, as the users API returns it.
/// </summary>
public class UserAccount
{
    public UserAccount()
    {
    }

    /// <summary>
    /// Takes over the fields of an Active Directory account.
    /// </summary>
    public UserAccount(AdUserAccount adUserAccount)
    {
        AuthorizationRoleIds = adUserAccount.AuthorizationRoleIds;
        Credentials = adUserAccount.Credentials;
        Email = adUserAccount.Email;
        FirstName = adUserAccount.FirstName;
        Id = adUserAccount.Id;
        LastName = adUserAccount.LastName;
        UserName = adUserAccount.UserName;
    }

    public string[] AuthorizationRoleIds { get; set; }
    public Credentials Credentials { get; set; }
    public string Description { get; set; }
    public string Email { get; set; }
    public string FirstName { get; set; }
    public string Id { get; set; }
    public string LastName { get; set; }
    public string UserName { get; set; }
}
