/*
 * Loads event types from the app server, localizes their display text, groups them, and sets which
 * events are enabled or hidden. It also builds readable names for event conditions. The
 * constructor subscribes to the resource, external event, partner, CMS and device streams, and
 * each value a stream emits replaces the matching list. The naming methods look up sources in
 * those lists, so a name can come out null until the streams have delivered data. GetEventsAsync
 * runs the fetch, then the grouping, then MakeEventAdjustments, and every name comparison there
 * uses localized text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Partners;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.Models.Search;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.ViewModels.Common;
using Dravavik.Configuration.ViewModels.Settings.Devices.Camera.Generic.RecordingSettings.Helpers;

namespace Dravavik.Configuration.Services
{
    public class EventService : IEventService
    {
        private readonly IWebApiClient _webApiClient;
        private readonly ILocaleService _localeService;
        private readonly IResourceService _resourceService;
        private readonly ICommonEventService _commonEventService;
        private readonly ISystemLogger _logger;
        /// <summary>
        /// Latest resource list from the common event service; it stays null until that stream
        /// first emits, which is why every lookup on it uses ?.
        /// </summary>
        private List<ResourceVm> _resourceList;

        public List<ExternalEventListener> ExternalEventList { get; private set; } = new List<ExternalEventListener>();
        public List<ExternalPartner> ExternalPartnerEventList { get; private set; } = new List<ExternalPartner>();
        public List<ResourceModel> CmsResourceList { get; private set; } = new List<ResourceModel>();
        public List<Device> Devices { get; private set; } = new List<Device>();

        public EventService(IWebApiClient webApiClient, ILocaleService localeService, IResourceService resourceService,ILoggerFactory loggerFactory, ICommonEventService commonEventService)
        {
            _webApiClient = webApiClient;
            _localeService = localeService;
            _resourceService = resourceService;
            _commonEventService = commonEventService;
            _logger = loggerFactory.GetSystemLogger(Common.Modules.ConfigModule);
            // Each subscription replaces its list as a whole rather than merging into it.
            _commonEventService.ResourceStream.Subscribe(r => _resourceList = r);
            _resourceService.ExternalEventsStream.Subscribe(e => ExternalEventList = e);
            _resourceService.ExternalPartnersStream.Subscribe(p => ExternalPartnerEventList = p);
            _resourceService.CMSResourcesStream.Subscribe(c => CmsResourceList = c);
            // Null entries are dropped, but a null emission sets Devices itself to null, which
            // GetDeviceEventName tolerates with ?.
            _resourceService.DevicesStream.Subscribe(c => Devices = c?.Where(t => t != null).ToList());
        }

        public async Task<List<ConfigEventVm>> GetEventsFlatAysnc()
        {
            const string url = "/AppServer/api/v1/Opp-event-type/list-byorder";
            var eventList = await _webApiClient.GetAsync<List<EventModel>>(url).ConfigureAwait(false);
            if (eventList != null)
            {
                // Display text is localized in place before wrapping, so later matching by name
                // must compare against localized strings.
                eventList.ForEach((v) => v.EventDisplayText = _localeService.GetLocaleStringByDisplayText(v.EventDisplayText));
                return eventList.Select(m => new ConfigEventVm(m)).ToList();
            }
            // A null response gives an empty list rather than null.
            return Enumerable.Empty<ConfigEventVm>().ToList();
        }

        /// <summary>
        /// Gets Event async.
        /// </summary>
        /// <returns></returns>
        public async Task<List<IEventItem>> GetEventsAsync(bool vasAIConfigured, bool isRuleSetting)
        {
            var eventList = await GetEventsFlatAysnc();
            if (eventList != null)
            {
                // Flat events are turned into group and child items before adjustments, because
                // the adjustments look for named groups.
                var evGroup = Group(eventList).ToList();
                return MakeEventAdjustments(evGroup, vasAIConfigured, isRuleSetting);
            }
            return Enumerable.Empty<ConfigEventVm>().ToList<IEventItem>();
        }

        /// <summary>
        /// Enables or disables specific events by localized name, both at top level and inside the
        /// Thermal Camera Events and System Events groups, and then strips the hidden events.
        /// </summary>
        private List<IEventItem> MakeEventAdjustments(List<IEventItem> eventList, bool vasAIConfigured, bool isRuleSetting)
        {
            if (eventList == null)
            {
                return Enumerable.Empty<ConfigEventVm>().ToList<IEventItem>();
            }

            UpdateEventStatus(eventList, "VAS AI", vasAIConfigured);
            // External Events stays enabled in rule settings or when no external event listener is
            // known. For example, outside rule settings with 3 listeners it is disabled.
            UpdateEventStatus(eventList, "External Events", isRuleSetting || ExternalEventList.Count == 0);

            //Update No Mask Alarm in its group Thermal Camera Events
            if (eventList.FirstOrDefault(v => v.EventDisplayText == _localeService.GetLocaleStringByDisplayText("Thermal Camera Events")) is ConfigEventGroupVm tGroup)
            {
                // Groups are found by their localized title, and only that group's children are
                // searched; ToList takes a snapshot of EventList to search in.
                UpdateEventStatus(tGroup.EventList.ToList(), "No Mask Alarm", isRuleSetting);
            }

            //Update Communication Events in its group System Events
            if (eventList.FirstOrDefault(v => v.EventDisplayText == _localeService.GetLocaleStringByDisplayText("System Events")) is ConfigEventGroupVm sysEvent)
            {
                // These communication and status events are enabled only in rule settings.
                UpdateEventStatus(sysEvent.EventList.ToList(), "Archiving Communication Failure", isRuleSetting);
                UpdateEventStatus(sysEvent.EventList.ToList(), "Camera Communication Failure", isRuleSetting);
                UpdateEventStatus(sysEvent.EventList.ToList(), "NAS Communication Failure", isRuleSetting);
                UpdateEventStatus(sysEvent.EventList.ToList(), "NVR Communication Failure", isRuleSetting);
                UpdateEventStatus(sysEvent.EventList.ToList(), "Operational Database Status", isRuleSetting);
                UpdateEventStatus(sysEvent.EventList.ToList(), "Open Alarm Count", isRuleSetting);
                UpdateEventStatus(sysEvent.EventList.ToList(), "Partner Event Listener Disconnected", isRuleSetting);
            }
            // These names are removed at top level and from inside every remaining group.
            return RemoveEvents(eventList, new List<string>
            {
                "VAX Event",
                "LPR Event",
                "Bookmark",
                "Facial Recognition Event",
                "UPP Date Expiration"
            }.Select(n => _localeService.GetLocaleStringByDisplayText(n)).ToList());
        }

        /// <summary>
        /// Sets IsEnabled on the first item whose display text equals the localized name. Nothing
        /// happens when no item matches, and children of groups are not searched here.
        /// </summary>
        private void UpdateEventStatus(IEnumerable<IEventItem> eventList, string eventName, bool status)
        {
            var localizedName = _localeService.GetLocaleStringByDisplayText(eventName);
            var eventObj = eventList.FirstOrDefault(v => v.EventDisplayText == localizedName);
            if (eventObj != null)
            {
                eventObj.IsEnabled = status;
            }
        }
        /// <summary>
        /// Keeps top-level items whose text matches none of the names, then removes matching
        /// children from each kept group in place.
        /// </summary>
        private static List<IEventItem> RemoveEvents(IList<IEventItem> eventList, List<string> events)
        {
            var keptItems = eventList.Where(v => !events.Any(k => v.EventDisplayText == k)).ToList();
            keptItems.ForEach(e =>
            {
                if (e is ConfigEventGroupVm evg)
                    evg.EventList?.Where(v => events.Any(k => v.EventDisplayText == k))?.ToList()
                        .ForEach(r => evg.EventList.Remove(r));
            });
            return keptItems;
        }

        /// <summary>
        /// Groups the specified events.
        /// </summary>
        /// <returns></returns>
        private List<IEventItem> Group(List<ConfigEventVm> events)
        {
            return new EventItemVisitor<ConfigEventVm, ConfigEventGroupVm>().Group(events);
        }

        /// <summary>
        /// Observable resource list
        /// </summary>
        public IObservable<List<ResourceVm>> ResourceStream => _commonEventService.ResourceStream;

        /// <summary>
        /// Gets event reference data model.
        /// </summary>
        /// <param name="eventResourceType">Type of the event resource.</param>
        /// <returns></returns>
        public List<Guid> GetEventReferenceDataModel(string eventResourceType)
        {
            return _resourceService.GetEventReferenceData(eventResourceType);
        }

        public string GetEventConditionName(EventCondition evnt)
        {
            var name = GetResourceName(evnt);
            var eventType = RecordingSettingsHelper.GetEventTypeName(evnt.EventType, evnt.EventState, evnt.SourceType);
            // Each source type prefixes the event type name with the resource name or an "Any …"
            // fallback. For example, a Video source with no known name gives "Any Video Resource-
            // " plus the event type text. VaxEvent and ExternalPartner return only the name or the
            // fallback, and unknown types give an empty string.
            return evnt.SourceType switch
            {
                SourceType.NVR => (name ?? "Any NVR") + "- " + eventType,
                SourceType.Video => (name ?? "Any Video Resource") + "- " + eventType,
                SourceType.Audio => (name ?? "Any Audio Resource") + "- " + eventType,
                SourceType.Analog => (name ?? "Any Video Resource") + "- " + eventType,
                SourceType.Digital => (name ?? "Any Digital Input") + "- " + eventType,
                SourceType.RelayOutput => (name ?? "Any Relay Output") + "- " + eventType,
                SourceType.SystemEvent => (name ?? "Any System Event") + "- " + eventType,
                SourceType.VaxEvent => name ?? (evnt.EventType == EventType.LprEvent ? "Any LPR Resources" : evnt.EventType == EventType.ExternalEvent ? "Any External Events" : "Any Vax Resources"),
                SourceType.ExternalPartner => name ?? ("Any Partner Resources" + "-" + "Partner Event listner Disconnected"),
                _ => string.Empty
            };
        }

        private string GetResourceName(EventCondition evnt)
        {
            // DeviceManager, ExternalEvent and ExternalPartner events use dedicated lookups, and
            // OperationalDatabase uses a fixed label. Any other event type looks up its source in
            // the resource list.
            return evnt.EventType switch
            {
                EventType.DeviceManager => GetDeviceEventName(evnt),
                EventType.ExternalEvent => GetExternalEventName(evnt),
                EventType.OperationalDatabase => "Operation Database Status",
                EventType.ExternalPartner => GetExternalPartnerEventName(evnt),
                _ => _resourceList?.FirstOrDefault(s => s.Id == evnt.SourceId)?.Name
            };
        }

        private string GetDeviceEventName(EventCondition evnt)
        {
            // Non-video device events are named from the resource list.
            if (evnt.SourceType != SourceType.Video) 
                return _resourceList?.FirstOrDefault(s => s.Id == evnt.SourceId)?.Name;

            // Video device events are named by the device's endpoint host. The Guid-like Id is
            // compared to SourceId as a string.
            return Devices?.FirstOrDefault(s => s.Id.ToString() == evnt.SourceId)?.EndPoint?.Host;
        }

        private string GetExternalEventName(EventCondition evnt)
        {
            var externalEvent = ExternalEventList?.FirstOrDefault(e => e.Id == evnt.SourceId);
            // For example, an external event named "Door" with ExtraDataXml "x='abc'" gives
            // "Door-ExternalEvent-Contains:abc".
            return externalEvent != null ? $"{externalEvent.Name}-{evnt.EventType}-Contains:{GetXpathValue(evnt.ExtraDataXml)}" : null;
        }

        private string GetExternalPartnerEventName(EventCondition evnt)
        {
            var externalEvent = ExternalPartnerEventList?.FirstOrDefault(e => e.Id == evnt.SourceId);
            return externalEvent != null ? externalEvent.Name + "-Partner Event Listner Disconnected" : null;
        }

        public static string GetXpathValue(string val)
        {
            var result = val;
            try
            {
                var start = val.IndexOf("'") + 1;
                var end = val.LastIndexOf("'");
                if (start != -1 && end != -1)
                {
                    result = val.Substring(start, end - start);
                }
            }
            catch (Exception)
            {
            }
            return result;
        }
    }
}
