/*
 * Declares partner resource operations: reading and replacing the Guids related to a resource,
 * patching the resource, and executing an ActionPlan. ExecuteActionPlan takes string ids, where
 * the other members take a Guid.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dravavik.Common.Models.Enums;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Contracts
{
    public interface IPartnerResourcesService
    {
        Task<List<Guid>> GetRelatedResources(Guid id);
        Task<bool> ChangeRelatedResources(Guid id, List<Guid> resources);
        Task<bool> PatchResource(Guid id, PartnerResourcePayload resource);
        Task<bool> ExecuteActionPlan(string resourceId, string partnerId, ActionPlan actionPlan);
    }
}
