/*
 * Wraps app server calls for partner resources: reading and changing a resource's related
 * resources, patching a resource, and running an action plan.
 */
using System.Collections.Generic;
using Dravavik.Common.Contracts;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Services.PartnerResources
{
  public class PartnerResourcesService : IPartnerResourcesService
  {
    private readonly IWebApiClient _webApiClient;
    public PartnerResourcesService(IWebApiClient webApiClient)
    {
      _webApiClient = webApiClient;
    }

    /// <summary>
    /// Reads related ids from the lpr route, while ChangeRelatedResources writes them through the
    /// partners route.
    /// </summary>
    public async System.Threading.Tasks.Task<List<System.Guid>> GetRelatedResources(System.Guid id)
    {
      var apiRoute = string.Format("/AppServer/api/v1/lpr/{0}/get-related-resources", id);
      return await _webApiClient.GetAsync<List<System.Guid>>(apiRoute);
    }
    public async System.Threading.Tasks.Task<bool> ChangeRelatedResources(System.Guid id, List<System.Guid> resources)
    {
      var apiRoute = string.Format("/AppServer/api/v1/partners/{0}/change-related-resource", id);
      return await _webApiClient.PutAsync(apiRoute, resources);
    }
    /// <summary>
    /// PATCH with the payload to the resource addressed by id.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> PatchResource(System.Guid id, PartnerResourcePayload resource)
    {
      var apiRoute = string.Format("/AppServer/api/v1/resources/{0}", id);
      return await _webApiClient.PatchAsync(apiRoute, resource);
    }
    /// <summary>
    /// Both ids are strings placed into the route as given: resourceId first, then partnerId after
    /// execute-action-plan.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> ExecuteActionPlan(string resourceId, string partnerId, ActionPlan actionPlan)
    {
      var apiRoute = string.Format("/AppServer/api/v1/access-controller/resource/{0}/execute-action-plan/{1}", resourceId, partnerId);
      return await _webApiClient.PostAsync(apiRoute, actionPlan);
    }
  }
}
