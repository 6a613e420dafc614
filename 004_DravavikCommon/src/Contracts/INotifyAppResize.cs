/*
 * Reports window state in two forms, the WPF WindowState and the custom WinState, and each form
 * has its own change event.
 */
using System;
using System.Windows;
using Dravavik.Common.Helpers;

namespace Dravavik.Common.Contracts
{
    public interface INotifyAppResize
    {
        WindowState WindowState { get; set; }
        event EventHandler StateChanged;
        WinState WinState { get; set; }
        event EventHandler WinStateChanged;
    }
}
