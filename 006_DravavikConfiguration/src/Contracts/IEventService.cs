using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Partners;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.ViewModels.Common;

namespace Dravavik.Configuration.Contracts
{
    /// <summary>
    /// Provides event information.
    /// </summary>
    public interface IEventService
    {
        /// <summary>
        /// Gets <see cref="ResourceVm"/> items.
        /// </summary>
        IObservable<List<ResourceVm>> ResourceStream { get; }

        /// <summary>
        /// Gets <see cref="ExternalEventListener"/> externalEventList.
        /// </summary>
        List<ExternalEventListener> ExternalEventList { get; }

        /// <summary>
        /// Gets <see cref="ExternalPartner"/> externalPartnerEventList.
        /// </summary>
        List<ExternalPartner> ExternalPartnerEventList { get; }

        /// <summary>
        /// Gets <see cref="ResourceModel"/> cmsResourceList.
        /// </summary>
        List<ResourceModel> CmsResourceList { get; }

        /// <summary>
        /// Gets Events
        /// </summary>
        Task<List<IEventItem>> GetEventsAsync(bool vasAIConfigured, bool isRuleSetting);

        /// <summary>
        /// Gets Event Reference Data Model
        /// </summary>
        /// <param name="eventResourceType"></param>
        List<Guid> GetEventReferenceDataModel(string eventResourceType);

        /// <summary>
        /// Gets config events in a flat, event view
        /// </summary>
        Task<List<ConfigEventVm>> GetEventsFlatAysnc();

        /// <summary>
        /// Gets devices list
        /// </summary>
        List<Device> Devices { get; }

        /// <summary>
        /// Gets the name of an event condition
        /// </summary>
        string GetEventConditionName(Common.Models.Configuration.EventCondition ev);
    }
}
