/*
 * Writes audit entries for configuration screens as a two-level hierarchy. Initialize fills a
 * workflow tree that maps each screen's audit key to a parent key. Every screen hangs under
 * "Configuration", whose own parent is the login key. That key is not in this tree, so it is
 * looked up in the shell-category audit logger taken from the logger factory. Log stamps the node
 * with the current epoch time and resolves its parent locally or in the shell logger. It then
 * commits the entry with the parent's id, linking it to the latest parent entry.
 */
using System.Threading.Tasks;
using Dravavik.Common;
using Dravavik.Common.Constants;
using Dravavik.Common.Contracts;
using Dravavik.Common.Services;

namespace Dravavik.Configuration.Services
{
    public class ConfigurationAuditLogger : Common.Services.AuditLogger
    {
        /// <summary>
        /// Used only to resolve parent keys that are not present in this logger's own tree, such as
        /// the login key that "Configuration" points to.
        /// </summary>
        private readonly AuditLogger _baseAuditLogger;
        public ConfigurationAuditLogger(ILoggerFactory loggerFactory, IGenericService genericService, IAuthService authService) : base(genericService, authService)
        {
            _baseAuditLogger = loggerFactory.GetAuditLogger(LoggerCategory.ShellLogger) as AuditLogger;
        }

        protected override void Initialize()
        {
            // Each entry's constructor argument is its parent key. The parent of "Configuration"
            // comes from the shell logger, and all other keys share "Configuration" as their
            // parent.
            _workflowTree = new()
            {
                { "Configuration", new(AuditLogConstants.LoginAuditKeys.Login) },
                { "ConfigAlarms", new("Configuration") },
                { "ConfigExternalEvents", new("Configuration") },
                { "ConfigGroupsHierarchy", new("Configuration") },
                { "ConfigRules", new("Configuration") },
                { "ConfigBackup", new("Configuration") },
                { "ConfigLogCollection", new("Configuration") },
                { "ConfigRestore", new("Configuration") },
                { "ConfigSoftwareUpdate", new("Configuration") },
                { "ConfigCameraAndDevices", new("Configuration") },
                { "ConfigIntegrationPartners", new("Configuration") },
                { "ConfigNvrs", new("Configuration") },
                { "ConfigRecordingFailovers", new("Configuration") },
                { "ConfigQuickConfiguration", new("Configuration") },
                { "ConfigValnebexNetGateway", new("Configuration") },
                { "ConfigLprSensor", new("Configuration") },
                { "ConfigVaxResource", new("Configuration") },
                { "ConfigFacialRecognition", new("Configuration") },
                { "ConfigAudioChannel", new("Configuration") },
                { "ConfigDigitalInput", new("Configuration") },
                { "ConfigEventsFramework", new("Configuration") },
                { "ConfigMaps", new("Configuration") },
                { "ConfigMonitors", new("Configuration") },
                { "ConfigNumericId", new("Configuration") },
                { "ConfigProcedures", new("Configuration") },
                { "ConfigRelayOutput", new("Configuration") },
                { "ConfigSchedules", new("Configuration") },
                { "ConfigTours", new("Configuration") },
                { "ConfigVideoChannel", new("Configuration") },
                { "ConfigViews", new("Configuration") },
                { "ConfigWebPages", new("Configuration") },
                { "ConfigAccessList", new("Configuration") },
                { "ConfigAppServerRedundancy", new("Configuration") },
                { "ConfigAutoArchive", new("Configuration") },
                { "ConfigEventsDatabase", new("Configuration") },
                { "ConfigInternetGateway", new("Configuration") },
                { "ConfigLicensing", new("Configuration") },
                { "ConfigNetworking", new("Configuration") },
                { "ConfigAuthentication", new("Configuration") },
                { "ConfigAuthRoles", new("Configuration") },
                { "ConfigUserGroups", new("Configuration") },
                { "ConfigUsers", new("Configuration") },
            };
        }

        public override async Task Log(string auditKey, string auditEntryType, string auditOperationType, string userAction)
        {
            try
            {
                var node = GetNode(auditKey);
                // When GetNode gives no node for the key, nothing is committed.
                if (node != null)
                {
                    // The id is overwritten on every log call, so later child entries refer to the
                    // most recent entry stamped on this node.
                    node.Id = CurrentEpochTime;
                    AuditNode parentNode = null;
                    // The local tree is checked first, and the shell logger is queried only when
                    // the key is not found here. An empty or whitespace ParentKey leaves
                    // parentNode null, so the entry is committed with a null parent id.
                    if (!string.IsNullOrWhiteSpace(node.ParentKey) && !_workflowTree.TryGetValue(node.ParentKey, out parentNode))
                        parentNode = _baseAuditLogger.GetNode(node.ParentKey);
                    await CommitLog(node.Id, parentNode?.Id, auditEntryType, auditOperationType, userAction);
                }
            }
            catch
            {

            }
        }
    }
}
