/*
 * Door resource view model that sends pulse, resume and override requests for the resource's VAX
 * door and shows the latest access-control event for that door. Live events whose source id
 * matches the resource fill the image, labels and message and set ShowEvent; each one also feeds a
 * subject whose throttled output hides the event again. GetAdditionalInfo fills the same fields
 * from an alarm lookup. All subscriptions sit in one composite that Dispose releases.
 */
using Prism.Commands;
using System.Windows.Input;
using Prism.Ioc;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.Models.VAX;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.Enums;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Views;
using Dravavik.Common.Models.Alarms;
using Dravavik.Common.Models.Enums;

namespace Dravavik.Common.UI.ViewModels;

public class VAXDoorResourceVm : ResourceVm
{
    public ICommand PulseDoorCommand { get; set; }
    public ICommand ResumeDoorCommand { get; set; }
    public ICommand OverideDoorCommand { get; set; }

    private IVaxService _vaxService;
    private INotificationService _notificationService;
    private IAlarmService _alarmService;
    private ICommand _configurationCommand;
    private AccessControlEventModel _accessControlEventModel;
    /// <summary>
    /// Turned on by matching live events, by GetAdditionalInfo and by a non-null
    /// AccessControlEventModel, and turned off by the throttled timer or a null model.
    /// </summary>
    private bool _showEvent = false;
    public string _imagePath;
    public string _eventLabel;
    public string _cardHolderLabel;
    public string _sourceName;
    public string _message;
    private bool _isSearchResult = false;

    /// <summary>
    /// Gets one value per matching live event; only its throttled output is used, to hide the
    /// event.
    /// </summary>
    private Subject<bool> _notification = new Subject<bool>();

    private readonly CompositeDisposable _disposables = new CompositeDisposable();

    public VAXDoorResourceVm()
    {
        // Services come from the static container locator, so the container must be built before
        // this view model is created; _localeService is a field of a base type, assigned here.
        _vaxService = ContainerLocator.Container.Resolve<IVaxService>();
        _notificationService = ContainerLocator.Container.Resolve<INotificationService>();
        _localeService = ContainerLocator.Container.Resolve<ILocaleService>();
        _alarmService = ContainerLocator.Container.Resolve<IAlarmService>();

        PulseDoorCommand = new DelegateCommand(PostVaxPulseDoorEvent);
        ResumeDoorCommand = new DelegateCommand(PostVaxResumeDoorEvent);
        // The override command expects a string array of mode, override type and minutes, checked
        // in PostVaxOverideDoorEvent.
        OverideDoorCommand = new DelegateCommand<string[]>(PostVaxOverideDoorEvent);

        ConfigurationCommand = NavigateToConfigurationCommand;

        _disposables.Add(_notificationService.Subscribe(EventType.AccessControlLiveEvents, true)
        .Subscribe((v) =>
        {
            var accessControlEvent = v.AccessControlTypeEvent;

            // Events are skipped while this instance is a search result, when they carry no
            // access-control payload, or when they come from another resource.
            if (!IsSearchResult && accessControlEvent != null && ResourceModel?.Id == accessControlEvent.SourceId)
            {
                //Populate card holder label from the first 2 words of the message
                if (!string.IsNullOrWhiteSpace(accessControlEvent.UserProfileImagePath) &&
                    !string.IsNullOrWhiteSpace(accessControlEvent.Message))
                {
                    string[] words = accessControlEvent.Message.Split(" ");

                    // For example the message "Jane Doe granted access" gives "Jane Doe", and a
                    // one-word message is used whole; the label is "N/A" unless both image path
                    // and message are non-blank.
                    CardHolderLabel = words.Length >= 2
                        ? string.Join(" ", words, 0, 2)
                        : string.Join(" ", words);
                }
                else
                {
                    CardHolderLabel = "N/A";
                }

                // Set even when the image path is blank, with whatever the service returns for it.
                ImagePath = _vaxService.GetImageUrl(accessControlEvent.UserProfileImagePath);
                // The label is the locale string keyed by the sub-event enum name, or null when no
                // locale service is present.
                EventLabel = _localeService?.GetLocaleString(accessControlEvent.SubEventType.ToString());
                Message = accessControlEvent.Message;
                SourceName = accessControlEvent.SourceName;

                ShowEvent = true;
                // Each push restarts the throttle window below.
                _notification.OnNext(true);
            }
        }));

        // Throttle emits only after 15 seconds with no further event, so a door with events
        // arriving every few seconds keeps its event shown until 15 seconds after the last one.
        _disposables.Add(_notification.Throttle(TimeSpan.FromSeconds(15))
        .Subscribe(v =>
        {
            ShowEvent = false;
        }));

        _disposables.Add(GetAuthZStream().Subscribe(ValidateAuthZ));
    }

    private void ValidateAuthZ(bool state)
    {
        AllowConfiguration = _authZService.AllowConfiguration;
    }

    public ICommand ConfigurationCommand
    {
        get => _configurationCommand;
        set => SetProperty(ref _configurationCommand, value);
    }

    public AccessControlEventModel AccessControlEventModel
    {
        get => _accessControlEventModel;
        set
        {
            SetProperty(ref _accessControlEventModel, value);
            // Raised after the model is stored, so listeners of both properties see a consistent
            // pair.
            ShowEvent = value != null;
        }
    }

    public bool ShowEvent
    {
        get => _showEvent;
        set => SetProperty(ref _showEvent, value);
    }

    public string ImagePath
    {
        get => _imagePath;
        set => SetProperty(ref _imagePath, value);
    }
    public string EventLabel
    {
        get => _eventLabel;
        set => SetProperty(ref _eventLabel, value);
    }
    public string CardHolderLabel
    {
        get => _cardHolderLabel;
        set => SetProperty(ref _cardHolderLabel, value);
    }
    public string SourceName
    {
        get => _sourceName;
        set => SetProperty(ref _sourceName, value);
    }
    public string Message
    {
        get => _message;
        set => SetProperty(ref _message, value);
    }

    /// <summary>
    /// While true, live events are ignored and only GetAdditionalInfo fills the event fields.
    /// </summary>
    public bool IsSearchResult
    {
        get { return _isSearchResult; }
        set { SetProperty(ref _isSearchResult, value); }
    }

    public override void Dispose()
    {
        base.Dispose();
        _disposables.Dispose();
        IsDisposed = true;
    }

    /// <summary>
    /// Starts the alarm lookup on the thread pool and returns at once without waiting for it; the
    /// catch blocks apply only to exceptions raised while the task is being started.
    /// </summary>
    public void GetAdditionalInfo(string Id)
    {


        try
        {
            Task.Run(async () =>
                {
                    AlarmAdditionalInfoQuery query = new AlarmAdditionalInfoQuery()
                    {
                        Ids = Id,
                        InputType = AlarmAdditionalInfoInputType.AccessControl
                    };
                    AlarmAdditionalInfo[] responses = await _alarmService.GetAdditionInformation(query);

                    // A null or empty response leaves every field as it was; only the first
                    // response is used.
                    if (responses != null && responses.Length > 0)
                    {
                        AlarmAdditionalInfo response = responses[0];
                        if (response.EventDetailObject != null)
                        {
                            // Applies the same labeling rules as a live event, but it does not
                            // push to _notification, so no timer hides this event.
                            EventDetailJson json = response.EventDetailObject;
                            //Populate card holder label from the first 2 words of the message
                            if (!string.IsNullOrWhiteSpace(json.UserProfileImagePath) &&
                                !string.IsNullOrWhiteSpace(json.Message))
                            {
                                string[] words = json.Message.Split(" ");

                                CardHolderLabel = words.Length >= 2
                                    ? string.Join(" ", words, 0, 2)
                                    : string.Join(" ", words);
                            }
                            else
                            {
                                CardHolderLabel = "N/A";
                            }

                            ImagePath = _vaxService.GetImageUrl(json.UserProfileImagePath);
                            EventLabel = _localeService?.GetLocaleString(json.SubEventType.ToString());
                            Message = json.Message;
                            SourceName = json.SourceName;

                            ShowEvent = true;
                        }
                    }
                }
            );
        }
        catch (TaskCanceledException)
        {
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Sends a request naming a single door, whose id is null when the model or its door is
    /// missing; as async void, the command does not wait for the post.
    /// </summary>
    private async void PostVaxPulseDoorEvent()
    {
        VaxDoorRequest query = new VaxDoorRequest()
        {
            DoorIds = new string[1]
            {
                ResourceModel?.VAXDoor?.Id?.ToString()
            }                    
        };
        await _vaxService.PostVaxPulseDoorEvent(ResourceModel?.DeviceId.ToString(), query);
    }

    private async void PostVaxResumeDoorEvent()
    {
        VaxDoorRequest query = new VaxDoorRequest()
        {
            DoorIds = new string[1]
            {
                ResourceModel?.VAXDoor?.Id?.ToString()
            }
        };
        await _vaxService.PostVaxResumeDoorEvent(ResourceModel?.DeviceId.ToString(), query);
    }

    /// <summary>
    /// Needs at least three entries, as in ["1", "2", "30"], which gives mode 1, override type 2
    /// and minutes "30"; a shorter or null array sends nothing.
    /// </summary>
    private async void PostVaxOverideDoorEvent(string[] obj)
    {
        if (obj != null && obj.Length > 2)
        {
            VaxDoorTimeZoneRequest request = new VaxDoorTimeZoneRequest();
            request.DoorIds = new string[1]
                        {
                            ResourceModel?.VAXDoor?.Id?.ToString()
                        };

            // An entry that does not parse leaves that request field at its default.
            if (int.TryParse(obj[0], out int num))
            {
                request.TimeZoneMode = num;
            }

            if (int.TryParse(obj[1], out int type))
            {
                request.OverrideType = type;
            }

            // Minutes is passed on as text without being parsed.
            request.Minutes = obj[2];
                await _vaxService.PostVaxOverideDoorEvent(ResourceModel?.DeviceId.ToString(), request);
        }
    }

    /// <summary>
    /// Replaces the base behavior completely: cascade is ignored and only a resource drop is
    /// signaled.
    /// </summary>
    public override void NotifyVmdcState(bool cascade = false)
    {
        NotifyResourceDrop();
    }
}
