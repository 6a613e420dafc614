/*
 * Declares an async contract that turns activity mapping request data into an activity model.
 */
using System.Threading.Tasks;
using Dravavik.Dashboard.Models;

namespace Dravavik.Dashboard.Contracts;

public interface IActivityMappingService
{
    Task<ActivityModel> GetActivitiesAsync(ActivityMappingRequestData requestData);
}
