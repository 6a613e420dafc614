/*
 * Marks a module view that exposes only a Name.
 */
namespace Dravavik.Common.Contracts
{
    public interface IModuleView
    {
        string Name { get; }
    }
}
