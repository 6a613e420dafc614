/*
 * Collects logs into the location given as saveLoc.
 */
namespace Dravavik.Common.Contracts;

public interface IErrorReporter
{
    void CollectLogs(string saveLoc);
}
