/*
 * Adds nothing to ResourceVm; all its behavior comes from the base class.
 */
using System.Reactive.Disposables;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using Prism.Mvvm;


namespace Dravavik.Common.UI.ViewModels;

public class UnknownResourceVm : ResourceVm
{
    public UnknownResourceVm()
    {
    }
}
