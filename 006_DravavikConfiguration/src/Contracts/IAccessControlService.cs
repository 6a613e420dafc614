/*
 * Declares async operations on access-control list entries keyed by Guid: listing, adding, saving,
 * deleting and bulk updating with an int enableDisable argument. Adding returns an
 * AddResponseModel; the other writes return a bool.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Contracts
{
    public interface IAccessControlService
    {
        Task<bool> DeleteAccessControlItem(Guid id);
        Task<List<AccessModel>> GetAccessModels();
        Task<bool> SaveAccessControlItem(Guid id, AccessModel t);
        Task<AddResponseModel> AddAccessList(AddAccessModel model);
        Task<bool> AccessControlBulkUpdate(int enableDisable, AccessListBulkUpdateModel model);
    }
}
