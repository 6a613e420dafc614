/*
 * A locale-aware view model that holds a RunContext and calls a hook when it is assigned.
 */
using Dravavik.Common.UI.Model;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Dashboard.ViewModels.Common
{
    public class ContextVm : LocaleVm
    {
        private RunContext _runContext;

        public RunContext RunContext
        {
            get => _runContext;
            set => SetProperty(ref _runContext, value, OnRunContextChanged);
        }

        /// <summary>
        /// Empty here; subclasses override it to react when RunContext is assigned through
        /// SetProperty.
        /// </summary>
        protected virtual void OnRunContextChanged()
        {

        }
    }
}
