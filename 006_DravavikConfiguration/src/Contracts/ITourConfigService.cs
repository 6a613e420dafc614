using System;
using System.Threading.Tasks;
using Dravavik.Common.Models;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Contracts
{
    /// <summary>
    /// Tour create, update and delete calls, implemented by TourConfigService.
    /// </summary>
    public interface ITourConfigService
    {
        Task<bool> UpdateTour(TourUpdateModel tourUpdateModel);
        Task<AddResponseModel> CreateTour(TourUpdateModel tourUpdateModel);
        Task<bool> DeleteTour(string tourId);
        void DeleteViewFromTour(Guid viewId);
    }
}
