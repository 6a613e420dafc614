using System;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using static Dravavik.Common.Modules;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.UI.Model;

namespace Dravavik.Configuration.ViewModels
{
    /// <summary>
    /// Fixes the module name and header key, and shows the module only while the user has the
    /// AllowConfiguration permission.
    /// </summary>
    public class ModuleVmBase: ViewModelBase
    {
        public override string ModuleName { get; set; } = ConfigModule;
        public override string ModuleHeaderKey { get; set; } = "Configuration";
        protected IAuditLogger _auditLogger;

        public ModuleVmBase()
        {
            _auditLogger = _loggerFactory.GetAuditLogger(LoggerCategory.ConfigLogger);
            
            SubscribeLocaleChange();

            GetAuthZStream().Subscribe(ValidateAuthZ);
        }

        private void ValidateAuthZ(bool state)
        {
            IsVisible = _authZService.AllowConfiguration;
        }
    }
}
