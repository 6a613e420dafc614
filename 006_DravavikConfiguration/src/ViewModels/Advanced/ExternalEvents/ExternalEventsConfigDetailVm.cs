/*
 * Backs a detail form for one external event listener and shows a short, live history of the
 * events it receives. LoadModel copies a selected item's listener into the bindable properties,
 * snapshots them for change tracking, and either marks a new listener dirty or subscribes to its
 * events. Activate feeds received events through DisplaReceivedEvent into ReceivedEvents on the UI
 * dispatcher. GetModel and GetModelAdd turn the edited values back into update or add requests.
 * Unload, Cleanup and Dispose release the single subscription held in _disposable.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App.UserSettings.Enums;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.Models.Partners;
using Dravavik.Common.UI.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Dravavik.Common.Helpers;

namespace Dravavik.Configuration.ViewModels.Advanced.ExternalEvents
{
    public class ExternalEventsConfigDetailVm : ChangeNotifier
    {
        private readonly IResourceNotificationService _resourceNotificationService;
        /// <summary>
        /// Holds the only live event subscription; Activate assigns it and Unload or Dispose
        /// releases it.
        /// </summary>
        private IDisposable _disposable;
        private EventItemVm _eventItemVm;
        private Guid _id;
        private bool _isHttpSelected;
        private string _name;
        /// <summary>
        /// Default port used until a listener is loaded.
        /// </summary>
        private int _port = 8000;
        private string _description;
        public List<StreamingProtocol> _transportTypeList;
        private StreamingProtocol _selectedTransportType;
        private string _httpUrlExtention;
        public List<string> _messageTypeList;
        private string _selectedMessageType;
        /// <summary>
        /// Newest received message is kept at index 0, with at most 10 entries.
        /// </summary>
        private ObservableCollection<string> _receivedEvents = new ObservableCollection<string>();

        public ExternalEventsConfigDetailVm(IResourceNotificationService resourceNotificationService)
        {
            _resourceNotificationService = resourceNotificationService;
            TrackErrors = true;
            // Offers four transports; the names must match what Enum.TryParse reads back in
            // HandleSingleSelection.
            TransportTypeList = new List<StreamingProtocol> { StreamingProtocol.HTTP, StreamingProtocol.TCP, StreamingProtocol.UDP, StreamingProtocol.WebSocket };
            MessageTypeList = new List<string> { "Json", "Text", "Xml" };
        }

        public EventItemVm EventItemVm
        {
            get { return _eventItemVm; }
            set { SetProperty(ref _eventItemVm, value); }
        }

        public Guid Id
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }

        public bool IsHttpSelected
        {
            get
            {
                return _isHttpSelected;
            }
            set
            {
                SetProperty(ref _isHttpSelected, value);
            }
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }

        public List<StreamingProtocol> TransportTypeList
        {
            get { return _transportTypeList; }
            set { SetProperty(ref _transportTypeList, value); }
        }

        public StreamingProtocol SelectedTransportType
        {
            get { return _selectedTransportType; }
            set
            {
                SetProperty(ref _selectedTransportType, value);
                // Keeps IsHttpSelected derived from the transport, so it changes whenever the
                // transport is set.
                IsHttpSelected = _selectedTransportType == StreamingProtocol.HTTP;
                // HTTP and WebSocket need a URL extension, so changing the transport can raise or
                // clear the error.
                ValidateErrors();
            }
        }

        public int Port
        {
            get { return _port; }
            set { SetProperty(ref _port, value); }
        }

        public string HttpUrlExtention
        {
            get { return _httpUrlExtention; }
            // ValidateErrors is passed to SetProperty, so editing the extension re-checks the same
            // rule as the transport setter.
            set { SetProperty(ref _httpUrlExtention, value, ValidateErrors); }
        }

        public List<string> MessageTypeList
        {
            get { return _messageTypeList; }
            set { SetProperty(ref _messageTypeList, value); }
        }

        public string SelectedMessageType
        {
            get { return _selectedMessageType; }
            set { SetProperty(ref _selectedMessageType, value); }
        }

        public ObservableCollection<string> ReceivedEvents
        {
            get { return _receivedEvents; }
            set { SetProperty(ref _receivedEvents, value); }
        }
        public string MessageFormat { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand SaveCommand { get; set; }

        public override void Dispose()
        {
            // Releases the event subscription before the base class is disposed.
            _disposable?.Dispose();
            base.Dispose();
        }

        public void Cleanup()
        {
            // Also empties the history, unlike Unload, which keeps it.
            Unload();
            ReceivedEvents.Clear();
        }

        internal void LoadModel(bool clearHistory, params EventItemVm[] selectedItemVms)
        {
            // Drops the previous subscription and change snapshots before any early return, so a
            // rejected call still leaves the form unloaded.
            Unload();
            if (selectedItemVms == null || selectedItemVms.Any(v => v == null)) return;

            if (selectedItemVms != null)
            {
                if (clearHistory)
                {
                    ReceivedEvents.Clear();
                }

                // A selection of two or more items loads nothing, leaving the form unloaded.
                if (selectedItemVms.Length == 1)
                {
                    // Assigns the field directly rather than through the EventItemVm property.
                    _eventItemVm = selectedItemVms[0];
                    HandleSingleSelection(_eventItemVm.EventListener);
                }
            }
        }
        private void HandleSingleSelection(ExternalEventListener v)
        {
            if (v != null)
            {
                Name = v.Name;
                // An Id that is not a valid Guid becomes Guid.Empty, which the check below treats
                // as a new, unsaved listener.
                Id = Guid.TryParse(v.Id, out Guid parsedId) ? parsedId : Guid.Empty;
                IsEnabled = v.Enabled;
                Description = v.Description;
                // Case-insensitive, so "tcp" becomes TCP; a missing or unknown name falls back to
                // HTTP.
                SelectedTransportType = Enum.TryParse(v.TransportType, true, out StreamingProtocol protocol) ? protocol : (SelectedTransportType = StreamingProtocol.HTTP);
                SelectedMessageType = v.MessageType;
                MessageFormat = v.MessageFormat;
                Port = v.Port;
                HttpUrlExtention = v.HttpUrlExtension;
                // Must run after every field above is assigned, because each snapshot captures the
                // loaded value as the baseline for change detection.
                RegisterProp();

                if (Id == Guid.Empty)
                {
                    // A new listener starts dirty and is validated at once, and it gets no
                    // subscription because it has no Id to subscribe with.
                    SetDirty(true);
                    ValidateErrors();
                }
                else
                {
                    Activate();
                }
            }
        }
        public void Unload()
        {
            _disposable?.Dispose();
            _disposable = null;
            ClearRegistries();
            ResetChangeStatus();
        }

        public void Activate()
        {
            // Keeps only external-event notifications from listeners and groups them into
            // one-second windows. Only the last event of each window reaches the UI thread, so
            // bursts are thinned out. An empty window gives null through LastOrDefault, which
            // DisplaReceivedEvent ignores. A second call replaces _disposable without disposing
            // it, so callers run Unload first, as LoadModel does.
            _disposable = _resourceNotificationService.SubscribeExternalEvents(Id)
                         .Where(t => t.EventType == Dravavik.Common.Models.Enums.EventType.ExternalEvent && t.SourceType == Dravavik.Common.Models.Enums.SourceType.ExternalEventListener)
                         .Buffer(TimeSpan.FromMilliseconds(1000))
                         .ObserveOn(Application.Current.Dispatcher)
                         .Subscribe(vs =>
                         {
                             DisplaReceivedEvent(vs.LastOrDefault());
                         });
        }

        private void DisplaReceivedEvent(SystemEvent v)
        {
            // Shows an event only when its first ExtraData key matches the selected message type,
            // ignoring case, and the form's listener is enabled.
            if (v?.ExtraData != null && v.ExtraData.Length > 0 && v.ExtraData[0].Key.Equals(SelectedMessageType, StringComparison.OrdinalIgnoreCase) && IsEnabled)
            {
                // The hour uses the 12-hour "hh" format, so the text reads like "2024-05-01
                // 03:15:09 - payload".
                string message = $"{v.Time.ToLocalTime():yyyy-MM-dd hh:mm:ss} - {v.ExtraData[0].Value}";
                // Check against the first item and return if it matches
                if (ReceivedEvents.Count > 0)
                {
                    var firstMessage = ReceivedEvents[0];
                    // Skips an event whose text equals the newest entry, which stops repeats
                    // within the same second from being listed twice.
                    if (firstMessage == message)
                    {
                        return;
                    }
                }
                // Caps the history at 10: with 10 entries, the oldest (last) one is removed before
                // the insert, so the count stays at 10.
                if (ReceivedEvents.Count == 10)
                {
                    ReceivedEvents.Remove(ReceivedEvents.Last());
                }

                ReceivedEvents.Insert(0, message);
            }
        }

        /// <summary>
        /// Each local captures the value as loaded, and each predicate reports a change when the
        /// current value differs from it. MessageFormat and Id are not tracked.
        /// </summary>
        private void RegisterProp()
        {
            var name = Name;
            RegisterProp(nameof(Name), () => name != Name);

            // The local shadows the property, so the lambda reads the property through this;
            // nameof still yields "IsEnabled".
            var IsEnabled = this.IsEnabled;
            RegisterProp(nameof(IsEnabled), () => IsEnabled != this.IsEnabled);

            var description = Description;
            RegisterProp(nameof(Description), () => description != Description);

            var selectedTransportType = SelectedTransportType;
            RegisterProp(nameof(SelectedTransportType), () => selectedTransportType != SelectedTransportType);

            var httpUrlExtension = HttpUrlExtention;
            RegisterProp(nameof(HttpUrlExtention), () => httpUrlExtension != HttpUrlExtention);

            var port = Port;
            RegisterProp(nameof(Port), () => port != Port);

            var messageType = SelectedMessageType;
            RegisterProp(nameof(SelectedMessageType), () => messageType != SelectedMessageType);
        }

        private void ValidateErrors()
        {
            // An error is set when the transport is HTTP or WebSocket and the URL extension is
            // null, empty or whitespace. TCP and UDP never raise it.
            SetError((SelectedTransportType == StreamingProtocol.HTTP || SelectedTransportType == StreamingProtocol.WebSocket) && string.IsNullOrWhiteSpace(HttpUrlExtention), false);
        }

        /// <summary>
        /// Builds an update request. It carries the Id as a Guid string and the transport as its
        /// enum name, which HandleSingleSelection parses back.
        /// </summary>
        internal UpdateExternalEventListener GetModel()
        {
            return new UpdateExternalEventListener
            {
                MessageFormat = MessageFormat,
                MessageType = SelectedMessageType,
                Description = Description,
                TransportType = SelectedTransportType.ToString(),
                HttpUrlExtension = HttpUrlExtention,
                Id = Id.ToString(),
                Name = Name,
                Port = Port,
                Enabled = IsEnabled
            };
        }

        /// <summary>
        /// Same as GetModel but without an Id, for creating a listener.
        /// </summary>
        internal AddExternalEventListener GetModelAdd()
        {
            return new AddExternalEventListener
            {
                MessageFormat = MessageFormat,
                MessageType = SelectedMessageType,
                Description = Description,
                TransportType = SelectedTransportType.ToString(),
                HttpUrlExtension = HttpUrlExtention,
                Name = Name,
                Port = Port,
                Enabled = IsEnabled
            };
        }
        internal void Reset()
        {
            // Clears change status and then the dirty flag, so the form shows no unsaved changes
            // after a save.
            ResetChangeStatus();
            SetDirty(false);
        }
    }
}
