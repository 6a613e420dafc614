/*
 * Moves to a view inside a named region and passes Prism navigation parameters.
 */
using Prism.Navigation;

namespace Dravavik.Common.Contracts
{
    public interface INavigationService
    {
        void Navigate(string view, INavigationParameters meta, string region);
    }
}
