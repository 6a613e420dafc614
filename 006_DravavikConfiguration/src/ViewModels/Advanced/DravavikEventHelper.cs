/*
 * Builds the lists of sources an event can be bound to in the advanced configuration view, and
 * converts event types between the form the view keeps and a combined form. GetResourceList
 * chooses a source set from the event's related-resource text. It either filters the supplied
 * resource view models by resource type or builds temporary view models from the event service's
 * devices, reference data or external lists, then turns each one into an item through one of three
 * private builders. Those builders take the SourceType from the resource type's name, and
 * GetSourceType lets some event codes override it. TransformEventType folds the camera and NVR
 * online events into PathConditionAction, and TransformEventOnSourceType expands it back using a
 * source type. Nothing is stored between calls; every method is static and works only on its
 * arguments.
 */
using System.Collections.Generic;
using System.Linq;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.ViewModels.Resources;

namespace Dravavik.Configuration.ViewModels.Advanced
{
    public static class DravavikEventHelper
    {
        /// <summary>
        /// Builds a plain ResourceItem for one resource under the given event; the display name is
        /// used when set, otherwise the raw Name.
        /// </summary>
        private static ResourceItem GetResourceItem(ResourceVm resourceVm, IEventItem eventVm)
        {
            // The source type depends on the event as well as the resource, so it comes from
            // GetSourceType rather than the resource type alone.
            var sourceType = GetSourceType(resourceVm.ResourceModel.ResourceType, eventVm);
            return new ResourceItem
            {
                ResourceId = resourceVm.Id,
                EventName = eventVm.Item.EventDisplayText,
                EventType = eventVm.EventType,
                ConditionEventType = eventVm.ConditionEventType,
                SourceType = sourceType,
                Name = resourceVm.DisplayName ?? resourceVm.Name
            };
        }

        /// <summary>
        /// Starts from the enum member whose name matches the resource type name, ignoring case. A
        /// few event codes then replace it, so an NVR resource under ExternalAlarmIsActivated ends
        /// up as EventListenerOutcome.
        /// </summary>
        private static SourceType GetSourceType(ResourceType resourceType, IEventItem eventVm)
        {
            var sourceType = SourceType.Default;
            // If no SourceType member has the resource type's name, TryParse writes the enum's
            // zero value into sourceType, so the value assigned just above does not survive a
            // failed parse.
            System.Enum.TryParse(resourceType.ToString(), true, out sourceType);
            // With a null event only the name-based value is returned; the event-code overrides
            // need an event.
            if (eventVm != null)
            {
                // The integer event code is cast straight to EventType, so codes with no case here
                // leave the name-based source type unchanged.
                switch ((EventType)eventVm.Item.EventCode)
                {
                    case EventType.ExternalAlarmIsActivated:
                        sourceType = SourceType.EventListenerOutcome;
                        break;
                    case EventType.CameraGoesOnline:
                        sourceType = SourceType.Camera;
                        break;
                    case EventType.NvrGoesOnline:
                        sourceType = SourceType.NVR;
                        break;
                    case EventType.DatabaseStatusChanged:
                    case EventType.OpenAlarmsLimitExceeded:
                        sourceType = SourceType.System;
                        break;
                    case EventType.ExternalPartnerEvent:
                        sourceType = SourceType.Partner;
                        break;
                }
            }

            return sourceType;
        }

        /// <summary>
        /// Maps CameraGoesOnline and NvrGoesOnline to the single PathConditionAction value and
        /// passes every other type through; TransformEventOnSourceType reverses this when given a
        /// source type.
        /// </summary>
        public static EventType TransformEventType(EventType eventType)
        {
            switch (eventType)
            {
                case EventType.CameraGoesOnline:
                case EventType.NvrGoesOnline:
                    return EventType.PathConditionAction;
                default:
                    return eventType;
            }
        }

        /// <summary>
        /// Builds an ExternalEventItem whose source type is always EventListenerOutcome, whatever
        /// the resource type; it uses the resource's Name, not its display name.
        /// </summary>
        private static ExternalEventItem GetExternalResourceItem(ResourceVm resourceVm, IEventItem eventVm)
        {
            return new ExternalEventItem
            {
                ResourceId = resourceVm.Id,
                EventName = eventVm.Item.EventDisplayText,
                EventType = eventVm.EventType,
                ConditionEventType = eventVm.ConditionEventType,
                SourceType = SourceType.EventListenerOutcome,
                Name = resourceVm.Name,
            };
        }

        /// <summary>
        /// Builds a ResourceActiveItem, upcast to ResourceItem by the Digital Inputs and Relays
        /// branches. Its source type is only the name match on the resource type, with no
        /// event-code override and no null check on the event.
        /// </summary>
        private static ResourceActiveItem GetResourceActiveItem(ResourceVm resourceVm, IEventItem eventVm, bool isActivated)
        {
            var sourceType = SourceType.Default;
            System.Enum.TryParse(resourceVm.ResourceModel.ResourceType.ToString(), true, out sourceType);
            return new ResourceActiveItem
            {
                ResourceId = resourceVm.Id,
                EventName = eventVm.Item.EventName,
                EventType = eventVm.EventType,
                SourceType = sourceType,
                ConditionEventType = eventVm.ConditionEventType,
                Name = resourceVm.Name,
            };
        }

        /// <summary>
        /// Returns the sources for one event. The list is never null: it is empty when the input
        /// resources are null or empty, or when the related-resource text matches no case.
        /// </summary>
        public static List<ResourceItem> GetResourceList(IEventService eventService,
            List<ResourceVm> resources, IEventItem eventVm, bool isallSelected = false)
        {
            List<ResourceItem> list = null;

            // This check gates every branch, including those that take their data from
            // eventService instead, so an empty resource list yields an empty result even for
            // Cameras or Event Listeners.
            if (resources != null && resources.Any())
            {
                // When all are selected the related-resource text is ignored and only camera
                // resources are returned (see the else branch).
                if (!isallSelected)
                {
                    // The related-resource text is trimmed, then matched exactly and
                    // case-sensitively against the case labels; for example, " Relays " matches,
                    // but "relays" falls to the default.
                    var dataSource = eventVm.GetItem().RelatedResources.Trim();
                    switch (dataSource)
                    {
                        case "NVRs":
                            list = resources.Where(r => r.ResourceModel?.ResourceType == ResourceType.NVR)
                                .Select(v => GetResourceItem(v, eventVm)).ToList();
                            break;
                        case "Audio Channels":
                            list = resources.Where(r => r.ResourceModel?.ResourceType == ResourceType.Device)
                                .Select(v => GetResourceItem(v, eventVm)).ToList();
                            break;
                        case "Cameras":

                            // Cameras come from eventService.Devices rather than the resources
                            // argument: each device is wrapped in a temporary view model named by
                            // its endpoint host, or null when it has no endpoint.
                            list = eventService.Devices.Select(v => new ResourceVm
                                {
                                    ResourceModel = new ResourceModel
                                    {
                                        Name = v.EndPoint?.Host, Id = v.Id, ResourceType = ResourceType.Camera
                                    }
                                }).Select(v => GetResourceItem(v, eventVm))
                                .ToList();
                            break;
                        case "Video Channels":
                            // CMSAlarm events take their cameras from the service's CMS resource
                            // list. The break inside the if skips the ordinary camera filter
                            // below.
                            if (eventVm.GetItem().EventCode == (int)EventType.CMSAlarm)
                            {
                                list = eventService.CmsResourceList.Where(r =>
                                        r.ResourceType == ResourceType.Camera)
                                    .Select(v => new ResourceVm { ResourceModel = v })
                                        .Select(v => GetResourceItem(v, eventVm))
                                        .ToList();

                                break;
                            }

                            list = resources.Where(r => r.ResourceModel?.ResourceType == ResourceType.Camera)
                                .Select(v => GetResourceItem(v, eventVm)).ToList();
                            break;
                        case "Digital Inputs":
                            list = resources.Where(r => r.ResourceModel?.ResourceType == ResourceType.DigitalInput)
                                .Select(v => GetResourceActiveItem(v, eventVm, v.IsActivated)).ToList<ResourceItem>();
                            break;
                        case "Relays":
                            list = resources.Where(r => r.ResourceModel?.ResourceType == ResourceType.Relay)
                                .Select(v => GetResourceActiveItem(v, eventVm, v.IsActivated)).ToList<ResourceItem>();
                            break;
                        case "Vax Doors":
                            list = resources.Where(r => r.ResourceModel?.ResourceType == ResourceType.VAXDoorResource)
                                .Select(v => GetResourceItem(v, eventVm)).ToList();
                            break;
                        case "LPR Video Sensors":
                            list = resources.Where(r => r.ResourceModel?.ResourceType == ResourceType.LPRSensorResource)
                                .Select(v => GetResourceItem(v, eventVm)).ToList();
                            break;
                        case "Open Alarms":
                            // Each open-alarm reference value becomes an item whose Id is that
                            // value and whose name is the event's description, so every item
                            // carries the same name.
                            list = eventService.GetEventReferenceDataModel("Open Alarms").Select(v => new ResourceVm
                                {
                                    ResourceModel = new ResourceModel { Name = eventVm.EventDescription, Id = v }
                                })
                                .Select(v => GetResourceItem(v, eventVm))
                                .ToList();
                            break;
                        case "Operational Databases":
                            // Operational Databases always yield exactly one item; if the
                            // reference data is empty, FirstOrDefault gives its element type's
                            // default as the Id.
                            var operationalDatabases = eventService.GetEventReferenceDataModel("Operational Databases");
                            list = (new List<ResourceVm>()
                                {
                                    new ResourceVm
                                    {
                                        ResourceModel = new ResourceModel
                                        {
                                            Name = "Operational Database Status",
                                            Id = operationalDatabases.FirstOrDefault(),
                                        }
                                    },
                                }
                                ).
                                Select(v => GetResourceItem(v, eventVm)).ToList();
                            break;
                        case "Upp Date Expiration":
                            list = eventService.GetEventReferenceDataModel("Upp Date Expiration")
                                .Select(v => new ResourceVm
                                {
                                    ResourceModel = new ResourceModel { Name = eventVm.EventDescription, Id = v }
                                }).Select(v => GetResourceItem(v, eventVm))
                                .ToList();
                            break;
                        case "Event Listeners":
                            // Listener ids are strings parsed as GUIDs; Guid.Parse throws on any
                            // id that is not a valid GUID, and the exception leaves this method,
                            // so no list is returned.
                            list = eventService.ExternalEventList.Select(v => new ResourceVm
                                {
                                    ResourceModel = new ResourceModel
                                    {
                                        Name = v.Name, Id = System.Guid.Parse(v.Id),
                                        ResourceType = ResourceType.EventListener
                                    },
                                })
                                .Select(v => GetExternalResourceItem(v, eventVm))
                                .ToList<ResourceItem>();
                            break;
                        case "Partner Details":
                            // Partner entries have no resource type set, so the resulting source
                            // type comes from the type's default name match unless the event code
                            // is ExternalPartnerEvent.
                            list = eventService.ExternalPartnerEventList.Select(v => new ResourceVm
                                {
                                    ResourceModel = new ResourceModel { Name = v.Name, Id = System.Guid.Parse(v.Id) }
                                })
                                .Select(v => GetResourceItem(v, eventVm))
                                .ToList();
                            break;
                        // Unknown related-resource text gives an empty list rather than an error.
                        default:
                            list = new List<ResourceItem>();
                            break;
                    }


                }
                else
                {
                    // The all-selected path keeps only resources whose model is a camera;
                    // resources with a null ResourceModel are skipped by the null-conditional
                    // comparison.
                    list = resources.Where(r => r.ResourceModel?.ResourceType == ResourceType.Camera)
                        .Select(v => GetResourceItem(v, eventVm)).ToList();
                }


            }

            // Covers the case where the resource check failed and list was never assigned.
            return list ?? new List<ResourceItem>();
        }

        /// <summary>
        /// Maps the same related-resource strings used by GetResourceList to a source type; unlike
        /// that method it does not trim, so padded text falls through to Default.
        /// </summary>
        public static SourceType GetRelatedSourceType(string relatedResource)
        {
            switch (relatedResource)
            {
                case "NVRs":
                    return SourceType.NVR;
                case "Cameras":
                    return SourceType.Camera;
                case "Video Channels":
                    return SourceType.VideoSource;
                case "Audio Channels":
                    return SourceType.AudioSource;
                case "Digital Inputs":
                    return SourceType.DigitalInput;
                case "Relays":
                    return SourceType.RelayOutput;
                case "Vax Doors":
                    return SourceType.Door;
                case "LPR Video Sensors":
                    return SourceType.LPRSensor;
                case "Open Alarms":
                case "Operational Databases":
                    return SourceType.System;
                case "Upp Date Expiration":
                    return SourceType.Default;
                case "Event Listeners":
                    return SourceType.EventListenerOutcome;
                case "Partner Details":
                    return SourceType.Partner;
                default:
                    return SourceType.Default;
            }


        }

        /// <summary>
        /// Reverses TransformEventType and maps several online event types to their status-change
        /// counterparts; any other type passes through unchanged.
        /// </summary>
        internal static EventType TransformEventOnSourceType(EventType eventType, SourceType sourceType)
        {
            switch (eventType)
            {
                case EventType.PathConditionAction:
                    // Only Camera restores CameraGoesOnline; every other source type, including
                    // Default, yields NvrGoesOnline, so PathConditionAction with SourceType.NVR or
                    // SourceType.System both become NvrGoesOnline.
                    return sourceType == SourceType.Camera ? EventType.CameraGoesOnline : EventType.NvrGoesOnline;
                case EventType.NvrIsOnline:
                    return EventType.NvrStatusChange;
                case EventType.DeviceIsOnline:
                    return EventType.CameraStatusChange;
                case EventType.PartnerOnline:
                    return EventType.PartnerStatusChange;
                case EventType.StreamIsOnline:
                    return EventType.CameraStreamConnectionStatusChanged;
                case EventType.CameraClientConnected:
                    return EventType.CameraStreamConnectionChanged;
                case EventType.ServerIsOnline:
                    return EventType.ServerStatusChange;
                default:
                    return eventType;
            }

        }
    }
}
