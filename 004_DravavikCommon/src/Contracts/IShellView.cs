/*
 * Adds a parameterless Show call to everything IViewContainer declares.
 */
namespace Dravavik.Common.Contracts
{
    public interface IShellView : IViewContainer
    {
        void Show();
    }
}
