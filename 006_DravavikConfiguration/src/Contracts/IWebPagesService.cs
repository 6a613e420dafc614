using System;
using System.Threading.Tasks;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Contracts
{
    /// <summary>
    /// This interface contains methods to configure the Web Pages.
    /// </summary>
    public interface IWebPagesService
    {
        /// <summary>
        /// Creating a page returns a response; update and delete report only a flag.
        /// </summary>
        Task<CreateResponse> CreateWebPage(WebPageModel webPagesModel);
        Task<bool> UpdatedWebPage(WebPageModel webPagesModel);
        Task<bool> DeleteWebPage(Guid guid);
    }
}
