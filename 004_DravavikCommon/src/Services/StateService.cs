/*
 * Signals save-state requests: each SaveState call pushes a new object to current RequestStream
 * subscribers.
 */
using System;
using System.Reactive.Subjects;
using Dravavik.Common.Contracts;

namespace Dravavik.Common.Services
{
    public class StateService : IStateService
    {
        private readonly Subject<object> _requestSubject = new Subject<object>();
        public IObservable<object> RequestStream => _requestSubject;
        public void SaveState() => _requestSubject.OnNext(new object());
    }
}
