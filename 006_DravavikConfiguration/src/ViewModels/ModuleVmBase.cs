/*
 * Base for the configuration module's view models. It fixes the module name and header key,
 * creates the configuration audit logger, subscribes to locale changes, and shows the module only
 * while authorization allows configuration.
 */
using System;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using static Dravavik.Common.Modules;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.UI.Model;

namespace Dravavik.Configuration.ViewModels
{
    public class ModuleVmBase: ViewModelBase
    {
        public override string ModuleName { get; set; } = Modules.ConfigModule;
        public override string ModuleHeaderKey { get; set; } = "Configuration";
        protected IAuditLogger _auditLogger;
        private string _licenseInfo;

        /// <summary>
        /// The text shown while the module is disabled: a running upgrade or an offline server.
        /// </summary>
        public string LicenseInfo
        {
            get => _licenseInfo;
            set => SetProperty(ref _licenseInfo, value);
        }

        public ModuleVmBase()
        {
            // Runs before any derived constructor body, so subclasses can use _auditLogger at
            // once.
            _auditLogger = _loggerFactory.GetAuditLogger(LoggerCategory.ConfigLogger);
            
            SubscribeLocaleChange();

            // This subscription is not stored anywhere. It keeps IsVisible in step with
            // AllowConfiguration for the life of the streams.
            GetAuthZStream().Subscribe(ValidateAuthZ);
        }

        private void ValidateAuthZ(bool state)
        {
            IsVisible = _authZService.AllowConfiguration;
        }
    }
}
