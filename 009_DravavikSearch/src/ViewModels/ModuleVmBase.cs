/*
 * Base for the search view models: it fixes the module name and header key to the search module,
 * and gives each instance a system logger and a locale-change subscription.
 */
using System.Windows;
using Dravavik.Common;
using Prism.Commands;
using System.Reactive.Linq;
using Dravavik.Common.Contracts;
using Dravavik.Common.Extensions;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Search.ViewModels
{
    public class ModuleVmBase : ViewModelBase
    {
        #region Members

        public override string ModuleName { get; set; } = Modules.SearchModule;
       
        public override string ModuleHeaderKey { get; set; } = Helpers.ResourceKeys.Search;

        protected ISystemLogger _systemLogger;

        #endregion Members

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleVmBase"/> class.
        /// </summary>
        public ModuleVmBase()
        {
            SubscribeLocaleChange();
            // The property initializer has already run, so ModuleName here is the search module
            // name.
            _systemLogger = _loggerFactory.GetSystemLogger(ModuleName);
        }

        #endregion 
    }
}
