/*
 * Marks a resource with a settable IsVmdcResource flag.
 */
namespace Dravavik.Common.Contracts
{
    public interface IVmdcResource
    {
        bool IsVmdcResource { get; set; }
    }
}
