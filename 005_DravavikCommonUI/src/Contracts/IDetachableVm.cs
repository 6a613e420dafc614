/*
 * Hook a view model implements to act before being detached.
 */
namespace Dravavik.Common.UI.Contracts
{
    public interface IDetachableVm
    {
        void OnBeforeDetaching();
    }
}
