/*
 * Exposes a flag, a client Guid that may be null, and a call to end the process.
 */
namespace Dravavik.Common.Contracts;

public interface ISystemInfra
{
    bool IsLtsb { get; }
    Guid? DravavikClientId { get; }
    void KillProcess();
}
