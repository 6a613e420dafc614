/*
 * Posts door pulse, resume and override requests and action plans for a device id, resolves image
 * URLs and related resource ids, and checks request ids synchronously. The override call takes a
 * VaxDoorTimeZoneRequest, while the pulse and resume calls take a VaxDoorRequest.
 */
using Dravavik.Common.Models.VAX;

namespace Dravavik.Common.Contracts
{
    public interface IVaxService
    {
        string GetImageUrl(string userProfileImagePath);
        Task PostVaxPulseDoorEvent(string deviceId, VaxDoorRequest data);
        Task PostVaxResumeDoorEvent(string deviceId, VaxDoorRequest data);
        Task PostVaxOverideDoorEvent(string deviceId, VaxDoorTimeZoneRequest data);
        Task ExecuteVAXActionPlanAsync(string deviceId, Guid id, VAXActionPlanModel data);
        Task<string[]> GetVaxRelatedResources(string resourceId);
        bool ValidateRequest(Guid requestId);
    }
}
