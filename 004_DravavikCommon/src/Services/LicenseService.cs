/*
 * Tracks the server license: whether it has expired, its extended details and its licensed
 * countries. It also forwards license activation and file-generation requests. LoadResources
 * subscribes once to license-failure notifications and then starts two fire-and-forget loads, so
 * it returns before the data arrives. IsLicenseExpired and LicenseStream are written both by those
 * notifications and by the extended-info load, so whichever runs last sets the current value.
 * ClearResources resets the expiry stream to null and the info stream to the default license
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Enums;
using Prism.Ioc;
using CT = System.Threading.CancellationToken;

namespace Dravavik.Common.Services;

public class LicenseService : ILicenseService
{
    private IWebApiClient _webApiClient;
    private IDisposable _subscription;
    private readonly ReplaySubject<bool?> _licenseStream;
    private readonly ReplaySubject<ExtendedLicenseInfo> _licenseInfo;


    public LicenseService(IWebApiClient webApiClient)
    {
        _webApiClient = webApiClient;

        // Each subject replays only its latest value to late subscribers.
        _licenseStream = new ReplaySubject<bool?>(1);
        _licenseInfo = new ReplaySubject<ExtendedLicenseInfo>(1);
    }
    
    public bool IsLicenseExpired { get; private set; }
    public IObservable<bool?> LicenseStream => _licenseStream;
    public IObservable<ExtendedLicenseInfo> LicenseInfoStream => _licenseInfo;
    public ExtendedLicenseInfo ExtendedLicenseInfo { get; private set; }
    public List<Country> LicenseCountries { get; private set; }
    
    public void ClearResources()
    {
        _licenseStream.OnNext(null);
        _licenseInfo.OnNext(DefaultInstanceFactory.ExtendedLicense);
    }

    public void LoadResources()
    {
        // The null check keeps repeated LoadResources calls from adding more notification
        // subscriptions.
        if (_subscription == null)
        {
            var notificationService = ContainerLocator.Container.Resolve<INotificationService>();
            _subscription = notificationService.Subscribe(EventType.LicenseFailure, true)
                .Subscribe(v =>
                {
                    // An On event marks the license expired, and any other state marks it not
                    // expired.
                    IsLicenseExpired = v.EventState == EventState.On;
                    _licenseStream.OnNext(IsLicenseExpired);
                });
        }

        LoadExtendedLicenseInfo();
        GetLicenseCountriesInfo();
    }

    public async void LoadExtendedLicenseInfo()
    {
        // Any failure is swallowed, leaving ExtendedLicenseInfo and the expiry flag as they were.
        // Because the method is async void, callers cannot await it or see its errors.
        try
        {
            // A null response falls back to the default license instance, so the checks below
            // always have an object to read.
            ExtendedLicenseInfo = await _webApiClient.GetAsync<ExtendedLicenseInfo>(Template.ExtendedLicense, CT.None).ConfigureAwait(false) ?? DefaultInstanceFactory.ExtendedLicense;
                
            _licenseInfo.OnNext(ExtendedLicenseInfo);

            // For example, a state other than Expired or Unknown still counts as expired when the
            // expiration date is before now, and Unknown counts as expired whatever the date.
            IsLicenseExpired = ExtendedLicenseInfo.ExpirationDate < DateTime.Now || ExtendedLicenseInfo.State is State.Expired or State.Unknown;
            _licenseStream.OnNext(IsLicenseExpired);

        }
        catch (Exception)
        {
        }
    }

    private async void GetLicenseCountriesInfo()
    {
        try
        {
            // Failures are swallowed, so LicenseCountries keeps its earlier value, or stays null
            // if no load has succeeded.
            LicenseCountries =await _webApiClient.GetAsync<List<Country>>(Template.Countries +
                                                                                            "?key=contries", CT.None).ConfigureAwait(false);
        }
        catch (Exception)
        {
        }
    }
    
    #region Commands

    /// <summary>
    /// Offline license activation 
    /// </summary>
    public async Task<ResponseModel<byte[], ErrorModel>> OfflineLicenceActivation(string file)
    {
        // Returns the client's response model, which holds either byte data or an error model.
        return await _webApiClient.UploadDataAsync<byte[], ErrorModel>(Template.OfflineLicenceActivation, file, CT.None)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Online license activation
    /// </summary>
    public async Task<ErrorModel?> OnlineFreeLicenceActivation(LicenseActivationPayload model)
    {
        return await _webApiClient.PostAsync<ErrorModel, LicenseActivationPayload>(Template.OnlineFreeLicenceActivation,model, CT.None, true).ConfigureAwait(false);
    }

    /// <summary>
    /// Online license activation
    /// </summary>
    public async Task<ErrorModel?> OnlineLicenceActivation(LicenseActivationPayload model)
    {
        return await _webApiClient.PostAsync<ErrorModel, LicenseActivationPayload>(Template.OnlineLicenceActivation,model, CT.None, true).ConfigureAwait(false);
    }

    public async Task<byte[]?> GenerateFreeLimitedVersion(LicenseActivationPayload model)
    {
        // Returns the downloaded bytes, which may be null.
        return await _webApiClient.PostAsyncDownload<LicenseActivationPayload>(Template.GenerateFreeLimitedVersion, model, CT.None).ConfigureAwait(false);
    }

    public async Task<byte[]?> GenerateRequestFile(LicenseActivationPayload model)
    {
        return await _webApiClient.PostAsyncDownload<LicenseActivationPayload>(Template.GenerateRequestFile, model, CT.None).ConfigureAwait(false);
    }


    #endregion
}
