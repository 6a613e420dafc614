/*
 * Buffers added items in a blocking queue and republishes them on Stream from one background loop
 * that Start launches, waiting before each item and discarding the backlog when it grows. Calls to
 * Start while a loop exists do nothing, and Dispose stops the loop and rejects further adds.
 */
using System;
using System.Collections.Concurrent;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

namespace Dravavik.Common.Helpers;

public class RxBackPressureHandler<T> : IDisposable
{
	private readonly BlockingCollection<T> _col = [];
	private CancellationTokenSource _cts;
	private bool _isDisposed;
	private readonly Subject<T> _subject = new Subject<T>();
	public IObservable<T> Stream => _subject;

	public void Add(T item)
	{
		if (!_isDisposed)
		{
			_col.Add(item);
		}
	}

	public void Dispose()
	{
		_isDisposed = true;
		_cts?.Cancel();
		_cts = null;
		_col.CompleteAdding();
		_subject.Dispose();
	}

	public void Start(int milliSecsInterval = 0)
	{
		if (_cts == null)
		{
			_cts = new CancellationTokenSource();
			var cts = _cts;
			Task.Run(async () =>
			{
				foreach (var item in _col.GetConsumingEnumerable())
				{
					await Task.Delay(milliSecsInterval);
					// When more than 10 items are still waiting, all of them are discarded and
					// only the current item is published.
					if (_col.Count > 10)
					{
						while (_col.TryTake(out _))
						{
						}
					}
					if (cts.IsCancellationRequested)
						break;
					_subject.OnNext(item);
				}

				while (_col.TryTake(out _))
				{
				}
				_col.Dispose();
			});
		}
	}
}
