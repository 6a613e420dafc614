/*
 * Pushes true or false values as connectivity is observed.
 */
using System;
using Dravavik.Common.Services;

namespace Dravavik.Common.Contracts
{
    public interface IInternetValidator
    {
        IObservable<bool> ConnectivityStream { get; }
    }
}
