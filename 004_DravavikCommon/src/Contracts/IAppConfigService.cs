/*
 * Holds server address properties and a method that changes the server.
 */
namespace Dravavik.Common.Contracts;

public interface IAppConfigService
{
    string DefaultServer { get; }
    string ServerUrl { get; }
    string WebSocketUrl { get; }
    void UpdateServer(string server);
}
