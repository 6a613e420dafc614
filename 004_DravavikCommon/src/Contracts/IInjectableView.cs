/*
 * Describes a view that can be injected, with an order, a startup flag, a fixed identity and a
 * name.
 */
using System;

namespace Dravavik.Common.Contracts
{
    public interface IInjectableView
    {
        int ViewOrder { get; set; }
        bool IsStartup { get; set; }
        Guid UniqueId { get; }
        string Name { get; }
    }
}
