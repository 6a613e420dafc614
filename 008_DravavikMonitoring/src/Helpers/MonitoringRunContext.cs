/*
 * Extends the run context with a hot stream of tab-state load requests. RequestLoadState pushes a
 * TabState only to current StateRequestStream subscribers, and nothing is replayed for later ones.
 */
using System.Reactive.Subjects;
using DynamicData;
using Dravavik.Common.Contracts;
using Dravavik.Common.UI.Model;
using Dravavik.Monitoring.Persistence;
using Dravavik.Monitoring.ViewModels;

namespace Dravavik.Monitoring.Helpers;

internal class MonitoringRunContext : RunContext
{
    private readonly Subject<TabState> _stateRequestSubject = new();
    public IObservable<TabState> StateRequestStream => _stateRequestSubject;
    public void RequestLoadState(TabState state) => _stateRequestSubject.OnNext(state);
}
