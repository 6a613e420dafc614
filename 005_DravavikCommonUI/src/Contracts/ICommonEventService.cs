using System;
using System.Collections.Generic;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Common.UI.Contracts;

/// <summary>
/// The resources as view models, shared by the screens that name an event's source.
/// </summary>
public interface ICommonEventService
{
    IObservable<List<ResourceVm>> ResourceStream { get; }
}
