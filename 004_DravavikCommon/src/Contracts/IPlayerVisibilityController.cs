/*
 * Shows or hides players with two calls that take no arguments.
 */
namespace Dravavik.Common.Contracts
{
    public interface IPlayerVisibilityController
    {
        void ShowPlayers();

        void HidePlayers();
    }
}
