using System;
using System.Threading.Tasks;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Contracts
{
    /// <summary>
    /// This interface contains methods to configure the View Configuration.
    /// </summary>
    public interface IViewConfigService
    {
        /// <summary>
        /// The result is nullable, so a caller must handle a null when the view is not created.
        /// </summary>
        Task<ViewItemCreateResponse?> CreateView(ViewItemPayload resourceModel);
        Task<bool> UpdateView(ViewItemPayload resourceModel);
       /// <summary>
       /// Deletes by view id; true reports success.
       /// </summary>
       Task<bool> DeleteView(Guid viewId);
    }
}
