/*
 * Returns a cached view model of the requested class type for a resource model, and declares
 * Dispose without extending IDisposable.
 */
using Dravavik.Common.Models;

namespace Dravavik.Common.Contracts
{
    public interface IResourceVmFactory
    {
        T GetCachedVm<T>(ResourceModel resourceModel, ISystemLogger systemLogger) where T : class;
        void Dispose();
    }
}
