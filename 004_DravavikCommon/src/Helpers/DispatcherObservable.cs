using System;
using System.Reactive.Linq;
using System.Windows.Threading;

namespace Dravavik.Common.Helpers
{
    /// <summary>
    /// Rx's ObserveOnDispatcher, which the served System.Reactive holds only for Windows 10
    /// target frameworks: values (and the end of the stream) reach the observer on the dispatcher of
    /// the thread that subscribes, at the given priority, in order.
    /// </summary>
    public static class DispatcherObservable
    {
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
    }
}
