/*
 * Exposes a single parameterless SaveState call that returns nothing.
 */
namespace Dravavik.Common.Contracts
{
    public interface IStateService
    {
        void SaveState();
    }
}
