using System;
using System.Reactive.Linq;
using System.Windows.Threading;

namespace Dravavik.Common.Helpers
{
    /// <summary>
    /// Rx's ObserveOnDispatcher and ObserveOn(Dispatcher), which the served System.Reactive holds only
    /// for Windows 10 target frameworks.
    /// </summary>
    public static class DispatcherObservable
    {
        /// <summary>
        /// Values (and the end of the stream) reach the observer on the dispatcher of the thread that
        /// subscribes, at the given priority, in order.
        /// </summary>
        public static IObservable<T> ObserveOnDispatcher<T>(this IObservable<T> source, DispatcherPriority priority)
        {
            return Observable.Create<T>(observer =>
            {
                var dispatcher = Dispatcher.CurrentDispatcher;
                return source.Subscribe(
                    v => dispatcher.BeginInvoke(priority, new Action(() => observer.OnNext(v))),
                    e => dispatcher.BeginInvoke(priority, new Action(() => observer.OnError(e))),
                    () => dispatcher.BeginInvoke(priority, new Action(observer.OnCompleted)));
            });
        }

        /// <summary>
        /// Values reach the observer on that dispatcher; with no dispatcher (no application) they pass
        /// on the producer's thread.
        /// </summary>
        public static IObservable<T> ObserveOn<T>(this IObservable<T> source, Dispatcher dispatcher)
        {
            return dispatcher == null ? source : source.ObserveOn(new DispatcherSynchronizationContext(dispatcher));
        }
    }
}
