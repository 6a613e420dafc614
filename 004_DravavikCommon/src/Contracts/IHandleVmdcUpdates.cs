/*
 * Runs one update step and reports its outcome as a bool.
 */
namespace Dravavik.Common.Contracts
{
    public interface IHandleVmdcUpdates
    {
        bool Execute();
    }
}
