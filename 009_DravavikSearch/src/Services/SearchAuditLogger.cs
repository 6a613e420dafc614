/*
 * Audit logger for search that defines its own tree of audit keys, where each node names a parent
 * key. Each entry is logged with its parent's id. Parents are looked up first in this tree and
 * then in the shell audit logger from the logger factory, so search entries can chain to nodes
 * outside this module, such as login.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dravavik.Common;
using Dravavik.Common.Constants;
using Dravavik.Common.Contracts;
using Dravavik.Common.Services;

namespace Dravavik.Search.Services
{
    public class SearchAuditLogger : AuditLogger
    {
        private readonly AuditLogger _baseAuditLogger;

        public SearchAuditLogger(ILoggerFactory loggerFactory, IGenericService genericService, IAuthService authService)
            : base(genericService, authService)
        {
            // The `as` cast yields null if the factory returns some other logger type.
            _baseAuditLogger = loggerFactory.GetAuditLogger(LoggerCategory.ShellLogger) as AuditLogger;
        }

        protected override void Initialize()
        {
            // Search sits under login, and the per-feature keys sit under Search. AlarmSearch and
            // EventSearch nest under Search_EventAlarmSearch. The two audit-log export keys attach
            // directly to login rather than to Search_AuditLog.
            _workflowTree = new Dictionary<string, AuditNode>()
            {
                { "Search", new AuditNode(AuditLogConstants.LoginAuditKeys.Login) },
                // Search
                { "Search_Thumbnail", new AuditNode("Search") },
                { "Search_Museum", new AuditNode("Search") },
                { "Search_EventsFramework", new AuditNode("Search") },
                { "Search_EventAlarmSearch", new AuditNode("Search") },
                // Alarms/Search
                { "AlarmSearch", new AuditNode("Search_EventAlarmSearch") },
                // Events/Search
                { "EventSearch", new AuditNode("Search_EventAlarmSearch") },
                // Search
                { "Search_AnalyticSearch", new AuditNode("Search") },
                { "Search_AuditLog", new AuditNode("Search") },
                { "Search_AuditLog_HTMLExport", new AuditNode(AuditLogConstants.LoginAuditKeys.Login) },
                { "Search_AuditLog_ExcelExport", new AuditNode(AuditLogConstants.LoginAuditKeys.Login) },
            };
        }

        public override async Task Log(string auditKey, string auditEntryType, string auditOperationType, string userAction)
        {
            // If GetNode finds nothing for the key, nothing is logged.
            var node = GetNode(auditKey);
            if (node != null)
            {
                // The node is restamped on every log, so children point at its latest occurrence.
                // For example, logging "Search" and then "Search_AuditLog" makes the second
                // entry's parent id the stamp from the first.
                node.Id = CurrentEpochTime;
                AuditNode parent = null;
                // Keys found in the local tree never reach the shell logger. An empty or
                // whitespace ParentKey leaves parent null.
                if (!string.IsNullOrWhiteSpace(node.ParentKey) && !_workflowTree.TryGetValue(node.ParentKey, out parent))
                {
                    parent = _baseAuditLogger.GetNode(node.ParentKey);
                }

                // The parent id is null when no parent was found in either tree.
                await CommitLog(node.Id, parent?.Id, auditEntryType, auditOperationType, userAction);
            }
        }
    }
}
