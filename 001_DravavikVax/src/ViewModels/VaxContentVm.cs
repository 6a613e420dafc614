/*
 * Keeps the VAX content view model's address and enabled state in step with VAX notifications. The
 * constructor subscribes to NotifyVax notifications and keeps only those from the Vax source. When
 * a notification carries data, it is read as a configuration update. VaxModuleVm writes Url and
 * IsEnabled too, so whichever source writes last wins. Dispose ends the subscription.
 */
using System.Diagnostics;
using System.Reactive.Linq;
using Newtonsoft.Json;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Vax.ViewModels;

public class VaxContentVm : LocaleVm
{
    #region Fields

    private readonly IDisposable _subscription;

    private string? _url;

    #endregion

    #region Constructors

    public VaxContentVm(INotificationService notificationService)
    {
        // The subscription stays open until Dispose.
        _subscription = notificationService
            .Subscribe(EventType.NotifyVax, true)
            .Where(v => v.SourceType == SourceType.Vax)
            .Subscribe(v =>
            {
                var eventData = v.GetObject();
                Debug.WriteLine($"{nameof(VaxContentVm)} receieved event data of type {eventData?.Value.GetType()}");
                if (eventData != null)
                {
                    var data = JsonConvert.DeserializeObject<ConfigUpdatePayload>(eventData.Value);
                    if (data?.Data?.EndPoint != null)
                    {
                        Url = $"https://{data.Data.EndPoint.Host}:{data.Data.EndPoint.Port}/index.html";
                        IsEnabled = true;
                    }
                }
                else if (v.Operation == EventOperation.Deleted)
                {
                    IsEnabled = false;
                }

            });
    }

    #endregion

    #region Properties

    public string? Url
    {
        get => _url;
        set => SetProperty(ref _url, value);
    }

    #endregion

    #region Methods

    public override void Dispose()
    {
        base.Dispose();
        _subscription.Dispose();
    }

    #endregion
}
