using Dravavik.Common.Contracts;
using Dravavik.Common.Models;

namespace Dravavik.Common.UI.Services;

public static class ResourceVmFactoryExtensions
{
    /// <summary>
    /// The cached view model of <paramref name="resourceModel"/>, built without a logger (the
    /// resource dialogs ask for it in this form).
    /// </summary>
    public static T GetCachedVm<T>(this IResourceVmFactory factory, ResourceModel resourceModel) where T : class =>
        factory.GetCachedVm<T>(resourceModel, null);
}
