using System;
using System.Reactive.Subjects;
using Prism.Navigation;
using Dravavik.Common.Contracts;

namespace Dravavik.Common.UI.Model;

/// <summary>
/// Shared by the view models of one module screen: navigation requests from the pages to the
/// screen, and the saving of the screen's state.
/// </summary>
public class RunContext : IDisposable
{
    private readonly Subject<INavigationParameters> _navigationRequestSubject = new Subject<INavigationParameters>();

    public IObservable<INavigationParameters> NavigationRequestStream => _navigationRequestSubject;

    public IStateService StateService { get; set; }

    /// <summary>
    /// While true, SaveState does nothing (set while a layout is rebuilt).
    /// </summary>
    public bool PauseStateSave { get; set; }

    public void RequestNavigation(INavigationParameters parameters) => _navigationRequestSubject.OnNext(parameters);

    public void SaveState()
    {
        if (!PauseStateSave)
        {
            StateService?.SaveState();
        }
    }

    public void Dispose()
    {
        _navigationRequestSubject.OnCompleted();
        _navigationRequestSubject.Dispose();
    }
}
