/*
 * Fills the IAuthService contract with an always-logged-out implementation that does nothing:
 * every login method completes with false, Logout completes at once, user details read as null and
 * the notification hooks are empty.
 */
using System;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Services;

namespace Dravavik.Mini.Services
{
    public class MiniAuthService : IAuthService
    {
        private Subject<bool> _loginStatusStream;
        private Subject<LoginResponse> _loginResponseStream;

        /// <summary>
        /// Get-only with no assignment, so it stays false; IsADUser likewise stays false.
        /// </summary>
        public bool IsLoggedIn { get; }

        public IObservable<bool> LoginStatusStream
        {
            // The field is never set, so each get hands back a fresh Subject whose subscribers
            // receive no values.
            get { return _loginStatusStream ?? new Subject<bool>(); }
        }

        public IObservable<LoginResponse> LoginResponseStream
        {
            get { return _loginResponseStream ?? new Subject<LoginResponse>(); }
        }

        public string ErrorMessage => null;
        public string Username => null;
        public string Password => null;
        public LoginResponse LoginResponse => null;
        /// <summary>
        /// LogoutType is the only settable member and merely stores the value.
        /// </summary>
        public SystemLogoutType LogoutType { get; set; }
        public bool IsADUser { get; }

        public Task<bool> ChangePasswordAndLogin(string userName, string password, string newPassword)
        {
            return Task.FromResult(false);
        }

        public Task<bool> Login(string userName, string password)
        {
            return Task.FromResult(false);
        }

        public Task Logout()
        {
            return Task.CompletedTask;
        }

        public Task<bool> ReLogin()
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// Expression-bodied, so each read creates a new Subject that never emits.
        /// </summary>
        public IObservable<bool?> IsActiveDirectoryEnabledStream => new Subject<bool?>();

        public Task<bool> LoginAfterLogout()
        {
            return Task.FromResult(false);
        }

        public void RestoreInitiated()
        {
        }

        public void NotifyUserMode(bool active)
        {
        }
    }
}
