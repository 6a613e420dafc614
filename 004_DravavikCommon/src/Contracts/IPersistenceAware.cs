/*
 * Saves an implementer's state as a T value and restores it from one.
 */
namespace Dravavik.Common.Contracts
{
    public interface IPersistenceAware<T>
    {
        T GetState();

        void LoadState(T state);
    }
}
