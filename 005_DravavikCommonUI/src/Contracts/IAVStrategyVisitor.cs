/*
 * Contract for a disposable visitor that is handed resource view models and reports a single
 * StrategyModel for them.
 */
using System;
using Dravavik.Common.Contracts;
using Dravavik.Common.UI.Helpers.ResourceVmVisitor;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Common.UI.Contracts
{
    public interface IAVStrategyVisitor : IDisposable
    {
        void AcceptHost(AVBaseResourceVm videoResourceVm, ISystemLogger logger = null);
        StrategyModel GetStrategy();
    }
}
