/*
 * Runs the archiving of logs as a single call with no arguments.
 */
namespace Dravavik.Common.Contracts
{
    public interface ILogArchiver
    {
        void Run();
    }
}
