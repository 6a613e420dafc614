/*
 * Caches the latest external event listeners, external partners and CMS resources pushed by the
 * resource service. Each list property is replaced whole whenever its stream emits and holds an
 * empty list until the first emission. The common service's resource stream and the event
 * reference-data lookup are passed through unchanged.
 */
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Partners;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Search.Services
{
    public class EventAlarmModelService
    {
        private readonly IResourceService _resourceService;
        private readonly ICommonEventService _commonEventService;
        private readonly ISystemLogger _logger;

        public List<ExternalEventListener> ExternalEventList { get; private set; } = new List<ExternalEventListener>();

        public List<ExternalPartner> ExternalPartnerEventList { get; private set; } = new List<ExternalPartner>();

        public List<ResourceModel> CmsResourceList { get; private set; } = new List<ResourceModel>();

        public EventAlarmModelService(IResourceService resourceService, ILoggerFactory loggerFactory, ICommonEventService commonEventService)
        {
            _resourceService = resourceService;
            _commonEventService = commonEventService;
            _logger = loggerFactory.GetSystemLogger(Modules.SearchModule);

            // Each emission swaps in the emitted list reference; callers holding an earlier list
            // keep the old one. The assignment runs on whatever thread the stream emits on, with
            // no locking.
            _resourceService.ExternalEventsStream.Subscribe(e =>
            {
                ExternalEventList = e;
            });

            _resourceService.ExternalPartnersStream.Subscribe(p =>
            {
                ExternalPartnerEventList = p;
            });

            _resourceService.CMSResourcesStream.Subscribe(c =>
            {
                CmsResourceList = c;
            });
        }

        /// <summary>
        /// This is the common event service's stream as is, with no caching or transformation here.
        /// </summary>
        public IObservable<List<ResourceVm>> ResourceStream => _commonEventService.ResourceStream;

        /// <summary>
        /// Delegates straight to the resource service with the given type string.
        /// </summary>
        public List<Guid> GetEventReferenceDataModel(string eventResourceType) => _resourceService.GetEventReferenceData(eventResourceType);
    }
}
