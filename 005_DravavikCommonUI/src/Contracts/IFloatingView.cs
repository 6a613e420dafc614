/*
 * Disposable view that can be shown, carries a data context and tag, and raises a close request.
 */
using System;

namespace Dravavik.Common.UI.Contracts;

public interface IFloatingView : IDisposable
{
    object? DataContext { get; set; }
    object? Tag { get; set; }
    void Show();
    event EventHandler<IFloatingView> OnCloseRequest;
}
