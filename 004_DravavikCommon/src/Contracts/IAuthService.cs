/*
 * Carries login state as synchronous properties and stored credentials. Login status, login
 * responses and a nullable Active Directory flag are also published as observable streams.
 */
using Dravavik.Common.Models;
using Dravavik.Common.Services;

namespace Dravavik.Common.Contracts;

public interface IAuthService
{
    bool IsLoggedIn { get; }
    IObservable<bool> LoginStatusStream { get; }
    IObservable<LoginResponse> LoginResponseStream { get; }

    IObservable<bool?> IsActiveDirectoryEnabledStream { get; }

    string ErrorMessage { get; }

    Task<bool> Login(string userName, string password);
    
    Task<bool> ChangePasswordAndLogin(string userName, string password, string newPassword);
    
    Task<bool> ReLogin();
    
    string Username { get; }
    string Password { get; }
    LoginResponse LoginResponse { get; }

    Task Logout();
    /// <summary>
    /// LogoutType is the only member with a public setter, so any caller can change it.
    /// </summary>
    SystemLogoutType LogoutType { get; set; }

    bool IsADUser { get; }

    Task<bool> LoginAfterLogout();

    void RestoreInitiated();

    void NotifyUserMode(bool active);
}
