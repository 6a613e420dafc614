/*
 * Describes a view with a settable order, a title, a detach flag and a data context.
 */
namespace Dravavik.Common.Contracts;

public interface IDetachableView
{
    int ViewOrder { get; set; }
    string Title { get; }
    bool CanDetach { get; }
    object DataContext
    {
        get;
    }
}
