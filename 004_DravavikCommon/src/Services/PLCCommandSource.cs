/*
 * Turns raw PLCCommand messages from IPLCService into typed command streams. Commands are handled
 * on Scheduler.Default: every translator whose CanTranslate accepts the command produces a
 * BaseCommand, which goes to the Subject registered for its exact runtime type. Subjects are
 * created lazily by GetCommandStream<T>, so a command translated before any stream for its type is
 * requested is dropped, and a subclass of T never reaches T's stream.
 */
using System.Collections.Concurrent;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

using Dravavik.Common.Contracts;
using Dravavik.Common.Contracts.PLC;
using Dravavik.Common.Models.PLC.Commands;
namespace Dravavik.Common.Services;

public class PLCCommandSource : IPLCCommandSource
{
    private List<IPLCDevice> _plcDevices;
    private IPLCService _plcService;
    private List<IMessageTranslator<BaseCommand>> _messageTranslators;
    private CompositeDisposable _disposables = [];
    private ConcurrentDictionary<Type, Subject<BaseCommand>> _streamMap = [];

    public PLCCommandSource(List<IPLCDevice> plcDevices,
        List<IMessageTranslator<BaseCommand>> messageTranslators,
        IPLCService plcService)
    {
        _plcService = plcService;
        _plcDevices = plcDevices;
        _messageTranslators = messageTranslators;

        _disposables.Add(_plcService.CommandStream.ObserveOn(Scheduler.Default).Subscribe(ProcessCommands));
    }

    private void ProcessCommands(PLCCommand plcCommand)
    {
        // Translators are not exclusive: if several accept the same command, each result is
        // published.
        foreach (var translator in _messageTranslators)
        {
            if (translator.CanTranslate(plcCommand))
            {
                var cmd = translator.Translate(plcCommand);
                if (cmd != null && _streamMap.TryGetValue(cmd.GetType(), out var subject))
                {
                    subject.OnNext(cmd);
                }
            }
        }
    }

    /// <summary>
    /// sampling is in milliseconds; 0 returns every command, otherwise Sample emits only the latest
    /// per window, e.g. commands at 10, 50 and 150 ms yield just the 150 ms one at the 200 ms tick.
    /// </summary>
    public IObservable<T> GetCommandStream<T>(int sampling = 200) where T : BaseCommand
    {
        var key = typeof(T);
        if (_streamMap.TryGetValue(key, out var existingStream))
        {
            if (sampling == 0)
                return existingStream.Cast<T>();

            return existingStream.Cast<T>().Sample(TimeSpan.FromMilliseconds(sampling));
        }

        var newStream = new Subject<BaseCommand>();

        // TryAdd fails when another thread registered the type in between; the else branch then
        // reads the stored subject so every caller shares one stream.
        if (_streamMap.TryAdd(key, newStream))
        {
            if (sampling == 0)
                return newStream.Cast<T>();

            return newStream.Cast<T>().Sample(TimeSpan.FromMilliseconds(sampling));
        }
        // Very unlikely to happen, in case of a race condition
        else
        {
            if (sampling == 0)
                return _streamMap[key].Cast<T>();

            return _streamMap[key].Cast<T>().Sample(TimeSpan.FromMilliseconds(sampling));
        }
    }
}
