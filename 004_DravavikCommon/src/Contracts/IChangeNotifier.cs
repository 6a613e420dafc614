/*
 * Reports dirty and error state as bool properties, each with a matching change event.
 */
namespace Dravavik.Common.Contracts;

public interface IChangeNotifier
{
    public event Action<bool> IsDirtyChanged;
    public event EventHandler<bool> OnErrorChanged;
    bool HasError { get; }
    bool IsDirty { get; }
}
