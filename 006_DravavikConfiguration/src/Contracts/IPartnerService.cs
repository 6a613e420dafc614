/*
 * Declares external partner operations: fetching a partner and the partner types, checking
 * communication, creating, updating and deleting partners, reading access-control resources, and
 * reading or updating partner and related resources. Check, create and update each come in two
 * forms: one returns a bool or a CreatePartnerResponse, and the other returns a ResponseModel
 * holding ResponseStatus or ErrorModel.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Partners;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Contracts
{
    public interface IPartnerService
    {
        /// <summary>
        /// Takes the partner id as a string, unlike the Guid partnerId used by the members below.
        /// </summary>
        Task<ExternalPartner?> GetPartner(string partnerId);
        Task<List<PartnerType>?> GetPartnerTypes();
        Task<bool> CheckPartnerCommunication(PartnerModel partnerModel, Guid nvrId);
        Task<ResponseModel<ResponseStatus, ErrorModel>> CheckPartnerCommunicationError(PartnerModel partnerModel, Guid nvrId);
        Task<CreatePartnerResponse> CreatePartner(PartnerModel partnerModel, Guid nvrId);
        Task<ResponseModel<ResponseStatus, ErrorModel>> CreatePartnerWithErrorResp(PartnerModel partnerModel, Guid nvrId);
        /// <summary>
        /// Takes a serverId, where the communication and creation members take an nvrId.
        /// </summary>
        Task<VAXPartnerResources?> GetAccessControlVaxResources(PartnerModel partnerModel, Guid serverId);
        Task<List<string>?> GetPartnerResources(Guid partnerId);
        /// <summary>
        /// Returns related resource ids as strings, while IPartnerResourcesService returns them as
        /// Guids.
        /// </summary>
        Task<List<string>> GetRelatedResources(Guid partnerId);
        Task<bool> UpdatePartnerResources(List<PartnerResource> partnerResources, Guid partnerId);
        Task<bool> UpdateRelatedResources(List<string> relatedResourcesIds, Guid partnerId);
        Task<bool> UpdateExternalPartner(ExternalPartner externalPartner);
        Task<ResponseModel<ResponseStatus, ErrorModel>> UpdateExternalPartnerWithErrorResp(ExternalPartner externalPartner);
        Task<bool> DeleteExternalPartner(Guid partnerId);
        Task<bool> RefreshUserInfo(Guid serverId);
    }
}
