/*
 * Manages the user's authenticated session against the application server: logging in (optionally
 * changing the password at the same time), re-logging in with stored credentials, keeping the
 * token fresh, reacting to force-logout notifications and logging out. A successful login stores
 * the LoginResponse, hands the token to the token provider, and starts a background keep-alive
 * loop tied to _tokenSource. It then subscribes to notifications once, waits for the license
 * result and only then publishes the login status. State is exposed both as properties and as Rx
 * streams, and the login status stream drives the Active Directory detection wired up in the
 * constructor. Logout clears state first and publishes false at the end.
 */
using Prism.Events;
using Prism.Ioc;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Dravavik.Common.Services;

public class AuthService : IAuthService
{
    private readonly IWebApiClient _webApiClient;
    private readonly ITokenProvider _tokenProvider;

    /// <summary>
    /// Cancels the keep-alive loop; replaced on successful logins and set to null on logout.
    /// </summary>
    private CancellationTokenSource _tokenSource;
    private readonly ILocaleService _localeService;
    private KeepAliveResponse _keepAliveResponse;
    private INotificationService? _notificationService;
    private const string ActiveDirectory = "Active Directory";
    /// <summary>
    /// Compared against the Id of the active authentication service to decide whether Active
    /// Directory is in use.
    /// </summary>
    private const string LocalDatabaseAuthId = "00000000-0000-0000-0000-000000000001";
    /// <summary>
    /// Replaced on each ValidateLicense call and completed by the first non-null license value.
    /// </summary>
    private TaskCompletionSource<bool> _taskCompletionSource;
    private readonly ILicenseService _licenseService;
    private readonly IEventAggregator _eventAggregator;
    private readonly ISystemInfra _systemInfra;
    private readonly ISystemLogger _logger;
    private bool _isActiveDirectoryEnabled;
    private bool _isLoggedIn;
    private string _errorMessage;
    private readonly string _localAuth = "Local";
    /// <summary>
    /// Replays its last value to late subscribers; null means the mode is unknown, as after logout.
    /// </summary>
    private readonly ReplaySubject<bool?> _isActiveDirectoryEnabledStream = new ReplaySubject<bool?>(1);
    /// <summary>
    /// Starts at false, so subscribers see logged out until a login attempt publishes.
    /// </summary>
    private readonly BehaviorSubject<bool> _loginStatusSubject = new BehaviorSubject<bool>(false);
    private readonly BehaviorSubject<LoginResponse> _loginResponseSubject = new BehaviorSubject<LoginResponse>(null);
    /// <summary>
    /// Set by RestoreInitiated and cleared by LoginAfterLogout; while set, ReLogin skips the
    /// server.
    /// </summary>
    private bool _restoreProcessInitiated;

    public IObservable<bool?> IsActiveDirectoryEnabledStream => _isActiveDirectoryEnabledStream;

    public AuthService(IWebApiClient webApiClient, ITokenProvider tokenProvider, ILocaleService localeService, ILicenseService licenseService, IEventAggregator eventAggregator, ISystemInfra systemInfra, ILoggerFactory loggerFactory)
    {
        _webApiClient = webApiClient;
        _tokenProvider = tokenProvider;
        _localeService = localeService;
        _licenseService = licenseService;
        _eventAggregator = eventAggregator;
        _systemInfra = systemInfra;
        _logger = loggerFactory.GetSystemLogger("System");
        // BehaviorSubject replays false at once, which changes nothing because _isLoggedIn starts
        // false. A true-to-false transition resets the Active Directory stream to null, and a
        // false-to-true transition fetches the authentication services on a background task.
        LoginStatusStream.Subscribe(v =>
        {
            if (_isLoggedIn && !v)
            {
                _isActiveDirectoryEnabledStream.OnNext(null);
            }

            if (!_isLoggedIn && v)
            {
                Task.Run(async () => await GetActiveDirectoryInfo());
            }

            _isLoggedIn = v;
        });
    }

    /// <summary>
    /// LoginResponse is cleared at the start of Logout while false is published only at its end,
    /// and a failed login can leave a non-null LoginResponse with status false.
    /// </summary>
    public bool IsLoggedIn => LoginResponse != null && _loginStatusSubject.Value;

    public bool IsADUser => _isActiveDirectoryEnabled;

    public IObservable<bool> LoginStatusStream => _loginStatusSubject;

    public string ErrorMessage => _errorMessage;

    public string Username { get; private set; }

    public string Password { get; private set; }

    public LoginResponse LoginResponse { get; private set; }

    public SystemLogoutType LogoutType { get; set; }

    public IObservable<LoginResponse> LoginResponseStream => _loginResponseSubject;

    public async Task<bool> ReLogin()
    {
        // During a restore this reports true without contacting the server.
        if (_restoreProcessInitiated)
            return _restoreProcessInitiated;

        // Uses the credentials saved by the last Login or ChangePasswordAndLogin; success
        // refreshes the response and token but neither restarts keep-alive nor republishes the
        // login status.
        var authInfo = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{Username}:{Password}"));
        var response = await DoLogin(Username, authInfo);

        var result = response?.Result;
        var isSuccessful = result != null && result.Status == Status.Authorized;

        if (isSuccessful)
        {
            LoginResponse = response.Result;
            _tokenProvider.Token = response.Result.Token;
            _loginResponseSubject.OnNext(response.Result);
        }

        return isSuccessful;
    }

    public void RestoreInitiated()
    {
        _restoreProcessInitiated = true;
    }

    public async Task<bool> LoginAfterLogout()
    {
        var username = Username;
        var password = Password;

        // Logout awaits its own five-second background step, so together with the delay below the
        // new login starts about six seconds later.
        await Logout();

        // Wait for one second before login in again.
        await Task.Delay(1000);

        var loginResult = await Login(username, password);
        // Cleared after the attempt whether it succeeded or not, so ReLogin talks to the server
        // again.
        _restoreProcessInitiated = false;
        return loginResult;
    }

    public async Task<bool> Login(string username, string password)
    {
        // Saved before the request, so they are kept for ReLogin even when this attempt fails.
        Username = username;
        Password = password;

        var authInfo = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{username}:{password}"));
        var response = await DoLogin(username, authInfo);

        // Only Status.Authorized counts; other statuses such as MustChangePassword go through
        // ProcessAuthErrors.
        var isSuccessful = response?.Result != null && response.Result.Status == Status.Authorized;
        if (!isSuccessful)
        {
            ProcessAuthErrors(response?.Result, response?.Error);
        }
        else
        {
            LogoutType = SystemLogoutType.Default;
            LoginResponse = response.Result;
            GlobalState.LoggedInUser = Username;
            _tokenSource = new CancellationTokenSource();
            _tokenProvider.Token = response.Result.Token;
            // Keep-alive fires eight minutes before the token timeout, with four minutes as the
            // fallback: a 30-minute timeout gives 22 minutes, a 5-minute one gives -3 and so 4
            // minutes.
            var tokenTimeout = response.Result.TokenTimeout.Subtract(TimeSpan.FromMinutes(8));
            KeepAlive(tokenTimeout < TimeSpan.Zero ? TimeSpan.FromMinutes(4) : tokenTimeout, _tokenSource.Token);
            RegisterNotifications();
        }
        if (isSuccessful)
        {
            // Awaited before publishing the status, so subscribers see true only after the license
            // result arrives; the license value does not affect the return value.
            await ValidateLicense();
        }
        _loginStatusSubject.OnNext(isSuccessful);
        return isSuccessful;
    }

    /// <summary>
    /// Callers pass the base64 of "username:password" as password, so that encoding is what the
    /// request's Password field carries.
    /// </summary>
    private async Task<ResponseModel<LoginResponse, ErrorModel>> DoLogin(string username, string password)
    {
        const string LoginUrl = "/AppServer/api/v1/login";
        var request = new { Username = username, Password = password };
        return await _webApiClient.DoLogin(LoginUrl, request, CancellationToken.None);
    }

    public async Task<bool> ChangePasswordAndLogin(string username, string password, string newPassword)
    {
        Username = username;
        // The new password is stored so a later ReLogin uses it.
        Password = newPassword;

        var authInfo = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{username}:{password}"));
        var authInfoWithNewPassword = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{username}:{newPassword}"));
        var response = await DoChangePasswordAndLogin(username, authInfo, authInfoWithNewPassword);

        var loginResponse = response.Result;
        var isSuccessful = loginResponse?.Status == Status.Authorized;
        if (!isSuccessful)
        {
            // No ErrorModel is passed, so the message comes only from the response status; a null
            // response yields the server-unavailable message.
            ProcessAuthErrors(loginResponse, null);
        }
        else
        {
            LoginResponse = loginResponse;
            GlobalState.LoggedInUser = Username;
            // A keep-alive loop from an earlier login is cancelled before the new one starts.
            _tokenSource?.Cancel();
            _tokenSource = new CancellationTokenSource();
            _tokenProvider.Token = loginResponse.Token;
            var tokenTimeout = loginResponse.TokenTimeout.Subtract(TimeSpan.FromMinutes(8));
            KeepAlive(tokenTimeout < TimeSpan.Zero ? TimeSpan.FromMinutes(4) : tokenTimeout, _tokenSource.Token);
            RegisterNotifications();
        }

        if (isSuccessful)
        {
            await ValidateLicense();
        }
        _loginStatusSubject.OnNext(isSuccessful);
        return isSuccessful;
    }

    private Task<bool> ValidateLicense()
    {
        _taskCompletionSource = new TaskCompletionSource<bool>();
        // Subscribing before LoadResources lets a value emitted while loading reach this
        // subscription; the task stays incomplete until a non-null value arrives.
        _licenseService.LicenseStream.Where(v => v != null).Take(1).Subscribe(v => _taskCompletionSource.SetResult(v.Value));
        _licenseService.LoadResources();
        return _taskCompletionSource.Task;
    }
     
    private void ProcessAuthErrors(LoginResponse loginResponse, ErrorModel error)
    {
        // Stored even on failure so the status stays readable through LoginResponse.
        LoginResponse = loginResponse;
        _errorMessage = "";
        if (error != null)
        {
            // A server error takes precedence over the status; the locale text keyed by the error
            // code is used, falling back to the server's message when the lookup returns null.
            _errorMessage = _localeService.GetLocaleString($"{error.Code}") ?? error.Message;
            // A concurrent-user license error replaces that text with a fixed message.
            if (error.Arguments.Any() && error.Arguments[0].Name == "moduleNames" && error.Arguments[0].Value == "Concurrent Users")
                _errorMessage = "Concurrent Users license limit was reached";
        }
        else if (loginResponse?.Status == Status.EnforceComplexPassword ||
                 loginResponse?.Status == Status.MustChangePassword ||
                 loginResponse?.Status == Status.PasswordExpired)
        {
            //do nothing. UI will show change password when status is any of above three conditions
        }
        else if (loginResponse?.Status == Status.AccountExpired)
        {
            _errorMessage = "Account Expired";
        }
        else if (loginResponse?.Status == Status.AccessListViolation)
        {
            _errorMessage = _localeService.GetLocaleString("failed_accessviolation_list");
        }
        else if (loginResponse?.Status == Status.Unauthorized)
        {
            // _errorMessage was reset above, so the password-rule lines start from an empty
            // message.
            ProcessUnAuthErrors(loginResponse);
        }
        else if (loginResponse?.Status == Status.UserWithoutRoles)
        {
            _errorMessage = _localeService.GetLocaleString("user_without_roles");
        }
        else if (loginResponse == null)
        {
            // Reached when neither an error nor a response came back.
            _errorMessage = _localeService.GetLocaleString("application_server_unavailable_err_msg");
        }
    }


    private void ProcessUnAuthErrors(LoginResponse loginResponse)
    {
        if (loginResponse != null) {
            // A null or empty list leaves the message empty.
            if (loginResponse.LstPswdStatus?.Length > 0)
            {
                foreach (var lstErr in loginResponse?.LstPswdStatus)
                {
                    // Each status appends one localized line in list order; for example
                    // UpperCaseLetter then NoDigitInPswd gives two lines, each ending in a
                    // newline. Values not listed here add nothing.
                    switch (lstErr)
                    {
                        case LastPasswordStatus.PswdMinimumLength:
                            _errorMessage = _errorMessage + _localeService.GetLocaleString("Pswd_Minimum_Length") + Environment.NewLine; break;
                        case LastPasswordStatus.PswdMaximumLength:
                            _errorMessage = _errorMessage + _localeService.GetLocaleString("Pswd_Maximum_Length") + Environment.NewLine; break;
                        case LastPasswordStatus.UpperCaseLetter:
                            _errorMessage = _errorMessage + _localeService.GetLocaleString("Upper_Case_Letter") + Environment.NewLine; break;
                        case LastPasswordStatus.LowerCaseLetter:
                            _errorMessage = _errorMessage + _localeService.GetLocaleString("Lower_Case_Letter") + Environment.NewLine; break;
                        case LastPasswordStatus.NoDigitInPswd:
                            _errorMessage = _errorMessage + _localeService.GetLocaleString("No_Digit_In_Pswd") + Environment.NewLine; break;
                        case LastPasswordStatus.NoSpecialCharInPswd:
                            _errorMessage = _errorMessage + _localeService.GetLocaleString("No_Special_Char_In_Pswd") + Environment.NewLine; break;
                        case LastPasswordStatus.PswdContainUserName:
                            _errorMessage = _errorMessage + _localeService.GetLocaleString("Pswd_Contain_User_Name") + Environment.NewLine; break;
                        case LastPasswordStatus.UserPasswordStayTheSame:
                            _errorMessage = _errorMessage + _localeService.GetLocaleString("User_Pswd_Stay_The_Same") + Environment.NewLine; break;
                        case LastPasswordStatus.SameUserNameandPassword:
                            _errorMessage = _errorMessage + _localeService.GetLocaleString("UserName_And_Pswd_Stay_Same") + Environment.NewLine; break;
                    }

                }
            }
        }        
    }    


    private async Task<ResponseModel<LoginResponse, ErrorModel>> DoChangePasswordAndLogin(string username, string password, string newPassword)
    {
        const string ChangePasswordAndLoginUrl = "/AppServer/api/v1/change-password-and-login";
        // Both the old and new values arrive base64-encoded together with the username, as built
        // in ChangePasswordAndLogin.
        var request = new { Username = username, password, NewPassword = newPassword };
        return await _webApiClient.DoLogin(ChangePasswordAndLoginUrl, request, CancellationToken.None);
    }

    /// <summary>
    /// Keeps the token alive by given delay.
    /// </summary>
    /// <param name="delay">The delay between keep-alive requests.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    private async void KeepAlive(TimeSpan delay, CancellationToken cancellationToken)
    {
        // The catch only swallows cancellation, which awaiting Task.Run raises if the token is
        // already cancelled before the loop starts.
        try
        {
            const string KeepAliveUrl = "/AppServer/api/v1/sessions/keep-alive";
            await Task.Run(async () =>
            {
                while (true)
                {
                    // Cancellation is checked only here, so after Cancel the loop exits once its
                    // current delay ends, without sending another request.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }
                    // A null response keeps the current token, and the loop continues either way.
                    _keepAliveResponse = await _webApiClient.PostAsync<KeepAliveResponse>(KeepAliveUrl, CancellationToken.None);
                    if (_keepAliveResponse != null)
                    {
                        _tokenProvider.Token = _keepAliveResponse.Token;
                    }
                    await Task.Delay(delay);
                }
            }, cancellationToken);

        }
        catch (Exception ex) when (ex is TaskCanceledException || ex is OperationCanceledException)
        {
        }
    }

    private void RegisterNotifications()
    {
        // Resolved and subscribed once; later logins reuse the same subscription.
        if (_notificationService == null)
        {
            _notificationService = ContainerLocator.Container.Resolve<INotificationService>();
            // Only force-logout events carrying extra data reach NotificationReceived.
            _notificationService.Subscribe(EventType.ForceLogout, true).Where(v => v.ExtraData != null).Subscribe(NotificationReceived);
        }
    }

    private void NotificationReceived(SystemEvent @event)
    {
        var sessionInfo = JsonConvert.DeserializeObject<SystemLogoutData>(@event.GetObject().Value);
        // Only the notification for this client's session triggers a logout; others are ignored.
        if (sessionInfo?.Data?.UserSessionID == LoginResponse?.SessionId)
        {
            _logger.Info($"Force logout system with session Id: {sessionInfo?.Data?.UserSessionID}");
            // Set before Logout runs, so it is already in place when PreLogoutEvent is published.
            LogoutType = SystemLogoutType.ForceLogout;
            _errorMessage = _localeService.GetLocaleString("general_login_error");
            Logout();
        }
    }

    private async Task GetActiveDirectoryInfo()
    {
        const string AuthServicesUrl = "/AppServer/api/v1/authentication-services";
        var authServices = await _webApiClient.GetAsync<List<ActiveDirectoryModel>>(AuthServicesUrl, CancellationToken.None).ConfigureAwait(false);
        // A null or empty list leaves the flag and the stream unchanged.
        if (authServices != null && authServices.Any())
        {
            // Active Directory counts as enabled when the first active service's Id differs from
            // LocalDatabaseAuthId; if no service is active the Id is null, which also counts as
            // enabled.
            _isActiveDirectoryEnabled = authServices.FirstOrDefault(v => v.Active)?.Id != LocalDatabaseAuthId;
            _isActiveDirectoryEnabledStream.OnNext(_isActiveDirectoryEnabled);
        }
    }

    public async Task Logout()
    {
        // Notify observers of application logout. 
        if (IsLoggedIn)
        {
            // Published only while a session exists, before any state is cleared.
            _eventAggregator.GetEvent<PreLogoutEvent>().Publish();
        }

        // Cleared immediately, so IsLoggedIn turns false right away even though the status stream
        // changes later.
        LoginResponse = null;
        _loginResponseSubject.OnNext(null);

        // Stop all session and service monitors.
        GlobalState.CancellationTokenSource?.Cancel();
        GlobalState.CancellationTokenSource?.Dispose();
        // A fresh source is installed so monitors started after this logout get an uncancelled
        // token.
        GlobalState.CancellationTokenSource = new CancellationTokenSource();

        _tokenSource?.Cancel();
        _tokenSource = null;
        await Task.Run(async () =>
        {
            try
            {
                // Wait for 5 seconds for all processes to end.
                await Task.Delay(5000);

                // Disconnect with server notification.
                _notificationService?.Disconnect();

                // Report app logout to the server.
                const string LogoutUrl = "/AppServer/api/v1/logout";
                // Any exception here is caught and ignored, so the token below is cleared only
                // after the logout request, and is cleared even if that request fails.
                await _webApiClient?.PostAsync<object>(LogoutUrl, CancellationToken.None);
            }
            catch { }
            // Clean-up the saved token.
            _tokenProvider.Token = null;

            // Update application state
            var dispatcher = Application.Current?.Dispatcher;

            // With a WPF dispatcher the false status is published on the UI thread; without one,
            // the process is killed instead.
            if (dispatcher != null)
                dispatcher.InvokeAsync(() => { _loginStatusSubject.OnNext(false); });
            else
                _systemInfra.KillProcess();
        });
    }
    public void NotifyUserMode(bool isAd)
    {
        // Overrides the detected mode and pushes it to subscribers of the stream.
        _isActiveDirectoryEnabled = isAd;
        _isActiveDirectoryEnabledStream.OnNext(isAd);
    }
}
