/*
 * Exposes a settable Url, a Connect task that returns a bool, Close, and events for messages,
 * errors (System.IO.ErrorEventArgs) and bool connection status.
 */
using System.IO;

namespace Dravavik.Common.Contracts
{
    public interface IWebSocketClient
    {
        string Url { get; set; }
        bool IsConnected { get; }
        Task<bool> Connect();
        void Close();
        event EventHandler<string> MessageReceived;
        event EventHandler<ErrorEventArgs> ErrorOccured;
        event EventHandler<bool> ConnectionStatus;
    }
}
