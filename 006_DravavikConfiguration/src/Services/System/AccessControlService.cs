/*
 * Wraps the access-list endpoints of the web API. Each method builds a path under
 * PathConstants.AccessViolation, adds the item Guid for single-item calls, and passes it with any
 * model to the shared IWebApiClient, returning the client's result unchanged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
namespace Dravavik.Configuration.Services.SystemSettings;

public class AccessControlService : IAccessControlService
{
    #region private member
    private IWebApiClient _webApiClient;
    #endregion

    public AccessControlService(IWebApiClient webApiClient)
    {
        _webApiClient = webApiClient;
    }

    #region Service Methods
    /// <summary>
    /// Posts the new entry to the collection root and reads the response as an AddResponseModel.
    /// </summary>
    public async Task<AddResponseModel> AddAccessList(AddAccessModel model)
    {
        string apiPath = $"{PathConstants.AccessViolation}";
        return await _webApiClient.PostAsync<AddResponseModel, AddAccessModel>(apiPath, model);
    }

    public async Task<bool> DeleteAccessControlItem(Guid id)
    {
        string apiPath = $"{PathConstants.AccessViolation}/{id}";
        return await _webApiClient.DeleteAsync(apiPath);
    }
     
    public async Task<List<AccessModel>> GetAccessModels()
    {
        string apiPath = $"{PathConstants.AccessViolation}";
        return await _webApiClient.GetAsync<List<AccessModel>>(apiPath);
    }

    /// <summary>
    /// Save and delete address one item by its Guid, which interpolates in the default hyphenated
    /// form, while list and add use the bare root.
    /// </summary>
    public async Task<bool> SaveAccessControlItem(Guid id, AccessModel t)
    {
        string apiPath = $"{PathConstants.AccessViolation}/{id}";
        return await _webApiClient.PutAsync<AccessModel>(apiPath, t);
    }

    /// <summary>
    /// The integer goes into the path as is, so enableDisable 1 gives
    /// "{AccessViolation}/bulk-update/1", and the model travels as the PUT body.
    /// </summary>
    public async Task<bool> AccessControlBulkUpdate(int enableDisable, AccessListBulkUpdateModel model)
    {
        string apiPath = $"{PathConstants.AccessViolation}/bulk-update/{enableDisable}";
        return await _webApiClient.PutAsync<AccessListBulkUpdateModel>(apiPath, model);
    }
    #endregion
}
