/*
 * Sends tour create, update and delete requests to the app server's tours endpoints through the
 * web API client, and removes a deleted view from the tours cached by the resource service.
 * DeleteViewFromTour finds the cached tours that contain the view and strips it from their items
 * in place. It then deletes the tours left with no items and sends the rest back through
 * UpdateTour. Those server calls are started but not awaited, and any exception they raise is
 * swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Services.Resources
{
    public class TourConfigService : ITourConfigService
    {
        private IWebApiClient _webApiClient;
        private IResourceService _resourceService;

        public TourConfigService(IWebApiClient webApiClient, IResourceService resourceService)
        {
            this._webApiClient = webApiClient;
            this._resourceService = resourceService;
        }

        public async Task<bool> UpdateTour(TourUpdateModel tourUpdateModel)
        {
            const string API = "/AppServer/api/v1/tours/{0}";
            // The id is put straight into the path, e.g. Id "42" gives
            // "/AppServer/api/v1/tours/42".
            string url = string.Format(API, tourUpdateModel.Id);
            return await this._webApiClient.PutAsync(url, tourUpdateModel, CancellationToken.None);
        }
        public async Task<AddResponseModel> CreateTour(TourUpdateModel tourUpdateModel)
        {
            const string API = "/AppServer/api/v1/tours";
            return await this._webApiClient.PostAsync<AddResponseModel, TourUpdateModel>(API, tourUpdateModel, CancellationToken.None);
        }
        public async Task<bool> DeleteTour(string tourId)
        {
            const string API = "/AppServer/api/v1/tours/";
            string url = API + tourId;
            return await this._webApiClient.DeleteAsync(url, CancellationToken.None);
        }
        public void DeleteViewFromTour(Guid viewId)
        {
            // Picks only tours whose items include the deleted view; tours without it are never
            // touched. A tour whose TourItems is null is skipped here.
            var toureResources = this._resourceService.ResourceStreamModels
                .Where(v => v.ResourceType == ResourceType.Tour && v.TourItems != null && v.TourItems.Any(t => t.ViewId == viewId)).ToList();
            // Each matched tour goes into exactly one of these two lists, decided by what is left
            // once the view is removed.
            List<ResourceModel> toursToDelete = new();
            List<ResourceModel> toursToUpdate = new();
            toureResources.ForEach(t =>
            {
                // This overwrites TourItems on the cached model itself, so the local cache
                // reflects the removal before, and regardless of, the server call. Example: items
                // for views A and B, with A deleted, leave [B] and the tour is updated; items for
                // A alone leave an empty array and the tour is deleted.
                t.TourItems = t.TourItems?.Where(v => v.ViewId != viewId).ToArray();
                if (t.TourItems != null && t.TourItems.Any())
                {
                    toursToUpdate.Add(t);
                }
                else
                {
                    toursToDelete.Add(t);
                }
            });
            // List.ForEach takes an Action, so each async lambda runs only up to its first await
            // and ForEach moves on. The method returns without waiting for any request, and
            // exceptions surface only inside the lambda, where the catch absorbs them.
            toursToDelete.ForEach(async t =>
            {
                try
                {
                    await this.DeleteTour(t.Id.ToString());
                }
                catch
                {
                    //Since it depends upon the network activities so ignoring.
                }
            });
            toursToUpdate.ForEach(async t =>
            {
                try
                {
                    // The update body is rebuilt from the cached fields, carrying the
                    // already-filtered TourItems. When Convert.ToString returns null,
                    // ShortcutNumber falls back to an empty string.
                    var tourDetails = new TourUpdateModel
                    {
                        Name = t.Name,
                        Visible = t.Visible,
                        Description = t.Description,
                        ShortcutNumber = Convert.ToString(t.ShortcutNumber) ?? string.Empty,
                        Id = t.Id.ToString(),
                        TourItems = t?.TourItems.ToList()
                    };
                    await UpdateTour(tourDetails);
                }
                catch
                {
                    //Since it depends upon the network activities so ignoring.
                }
            });
        }
    }
}
