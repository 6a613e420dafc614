/*
 * Rate-limits an observable by letting one item through and then dropping every later item until a
 * set delay has passed on the scheduler's clock, while completion and errors are forwarded
 * unchanged. SampleFirst builds the observable. Each call to its Subscribe wraps the downstream
 * observer in a fresh filtering observer and returns that observer as the subscription handle.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;

namespace Dravavik.Common.Helpers
{
	public static class ReactiveExtensions
	{
		public static IObservable<T> SampleFirst<T>(this IObservable<T> source, TimeSpan delay, IScheduler timeSource = null)
		{
			return new SampleFirstObservable<T>(
				source,
				delay,
				timeSource ?? Scheduler.Default);
		}

		public sealed class SampleFirstObservable<T> : IObservable<T>
		{
			private readonly IObservable<T> _source;
			private readonly IScheduler _timeSource;
			private readonly TimeSpan _timespan;

			internal SampleFirstObservable(IObservable<T> source, TimeSpan timespan, IScheduler timeSource)
			{
				_source = source;
				_timeSource = timeSource;
				_timespan = timespan;
			}

			public IDisposable Subscribe(IObserver<T> observer)
			{
				var result = new SampleFirstObserver<T>(observer, _timespan, _timeSource);
				// The upstream subscription is tied to the observer's token, so disposing the
				// returned observer cancels it.
				_source.Subscribe(result, result.DisposeCancel.Token);
				return result;
			}
		}

		public sealed class SampleFirstObserver<T> : IObserver<T>, IDisposable
		{
			private readonly IObserver<T> _downstream;
			private readonly TimeSpan _delay;
			private readonly IScheduler _timeSource;
			/// <summary>
			/// Starting at MinValue guarantees that the first item always passes.
			/// </summary>
			private System.DateTimeOffset nextItemTime = DateTimeOffset.MinValue;

			internal CancellationTokenSource DisposeCancel { get; } = new CancellationTokenSource();

			internal SampleFirstObserver(IObserver<T> downStream, TimeSpan delay, IScheduler timeSource)
			{
				_downstream = downStream;
				_timeSource = timeSource;
				_delay = delay;
			}

			public void Dispose()
			{
				DisposeCancel.Cancel();
			}

			public void OnCompleted()
			{
				_downstream.OnCompleted();
			}

			public void OnError(Exception error)
			{
				_downstream.OnError(error);
			}

			public void OnNext(T value)
			{
				var currentTime = _timeSource.Now;
				// With a one-second delay, items at 0, 0.4 and 1.2 seconds pass only at 0 and 1.2,
				// because 0.4 falls before the 1-second threshold set by the first item.
				if (currentTime >= nextItemTime)
				{
					nextItemTime = currentTime.Add(_delay);
					_downstream.OnNext(value);
				}
			}
		}
	}
}
