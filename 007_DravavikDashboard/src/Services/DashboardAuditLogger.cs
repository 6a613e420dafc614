/*
 * Dashboard audit logger that stamps each logged node with the current epoch time and commits it
 * under its parent's id. It looks up a parent in its own workflow tree first and then in the shell
 * audit logger it gets from the factory.
 */
using System.Threading.Tasks;
using Dravavik.Common;
using Dravavik.Common.Constants;
using Dravavik.Common.Contracts;
using Dravavik.Common.Services;

namespace Dravavik.Dashboard.Services
{
    public class DashboardAuditLogger : AuditLogger
    {
        private readonly AuditLogger _baseAuditLogger;

        public DashboardAuditLogger(
            ILoggerFactory loggerFactory,
            IGenericService genericService,
            IAuthService authService) : base(genericService, authService)
        {
            _baseAuditLogger = loggerFactory.GetAuditLogger(LoggerCategory.ShellLogger) as AuditLogger;
        }

        protected override void Initialize()
        {
            // The tree holds a single entry, keyed "Dashboard", whose node is built from the login
            // audit key.
            _workflowTree = new()
            {
                { "Dashboard", new AuditNode(AuditLogConstants.LoginAuditKeys.Login, null) },
            };
        }

        /// <summary>
        /// A key with no node logs nothing. The node's Id is replaced on every call, and a parent
        /// that cannot be found is committed as a null parent id.
        /// </summary>
        public override async Task Log(string auditKey, string auditEntryType, string auditOperationType, string userAction)
        {
            var node = GetNode(auditKey);
            if (node is not null)
            {
                node.Id = CurrentEpochTime;
                AuditNode parentNode = null;
                if (!string.IsNullOrWhiteSpace(node.ParentKey))
                {
                    if (!_workflowTree.TryGetValue(node.ParentKey, out parentNode))
                    {
                        parentNode = _baseAuditLogger.GetNode(node.ParentKey);
                    }
                }
                await CommitLog(node.Id, parentNode?.Id, auditEntryType, auditOperationType, userAction);
            }
        }

        public string GetAuditParentId()
        {
            return GetNode("Dashboard")?.Id;
        }
    }
}
