/*
 * Watches URLs through Subscribe, Start and Stop, and as an IDisposable it must be disposed.
 */
using System;

namespace Dravavik.Common.Contracts
{
    public interface INetworkBeater : IDisposable
    {
        IObservable<bool> Subscribe(string url);

        void Start(string url);

        void Stop(string url);
    }
}
