/*
 * Lets an implementing resource expose a settable selected flag.
 */
namespace Dravavik.Common.Contracts
{
    public interface ISelectableResource
    {
        bool IsSelected { get; set; }
    }
}
