/*
 * Polls a status URL while the user is logged in and publishes on ConnectivityStream whether it
 * answered. Login starts a background loop that checks, publishes and then waits five seconds, and
 * logout cancels that loop's token.
 */
using System;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;

namespace Dravavik.Common.Services;

public class InternetValidator : IInternetValidator
{
    public IObservable<bool> ConnectivityStream => _connectivityStream;

    /// <summary>
    /// Starts at false, so subscribers see offline until the first check completes.
    /// </summary>
    private BehaviorSubject<bool> _connectivityStream = new BehaviorSubject<bool>(false);
    private IWebApiClient _webApiClient;
    private CancellationTokenSource _cts;

    public InternetValidator(IWebApiClient webApiClient, IAuthService authService)
    {
        _webApiClient = webApiClient;
        
        authService.LoginStatusStream.Subscribe((v) =>
        {
            if (v)
            {
                Start();
            }
            else
            {
                Stop();
            }
        });      
    }

    private void Start()
    {
        _cts?.Dispose();
        // Each Start creates a fresh token source for the new loop.
        _cts = new CancellationTokenSource();
        var token = _cts.Token;
        Task.Run(async () =>
        {
            do
            {
                var isOnline = await CheckInternetConnectivity();
                _connectivityStream.OnNext(isOnline);
                // The token is checked only after this delay, so after Stop the loop can still
                // finish its current check and wait before exiting.
                await Task.Delay(5000);
            } while (!token.IsCancellationRequested);
        });
    }

    private void Stop()
    {
        _cts?.Cancel();
        _cts = null;
    }
    
    private async Task<bool> CheckInternetConnectivity()
    {
        // Putting the current UTC time in the query makes each request URL differ.
        var url = $"http://test.maps-status.example/status.json?t={DateTime.Now.ToUniversalTime()}";
        return await _webApiClient.GetApiStatusAsync(CancellationToken.None,url);
    }
}
