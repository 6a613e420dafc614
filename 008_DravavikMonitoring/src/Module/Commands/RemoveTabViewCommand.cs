using Prism.Commands;

namespace Dravavik.Monitoring.Module.Commands;

/// <summary>
/// Closes a tab of the strip; the tab view model is the command parameter.
/// </summary>
public class RemoveTabViewCommand<T> : DelegateCommand<T>
{
    public RemoveTabViewCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        : base(executeMethod, canExecuteMethod)
    {
    }
}
