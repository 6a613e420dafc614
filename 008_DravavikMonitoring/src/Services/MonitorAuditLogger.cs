/*
 * Audit logger for monitoring actions that keeps its own key-to-parent tree and resolves parents
 * across it and the shell audit logger. Initialize fills _workflowTree. Log looks up the node for
 * a key, stamps it with the current epoch time as its Id, and finds the parent node. The parent is
 * looked up here first and in the shell logger second. The entry is then committed with both ids.
 */
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Services;
using Dravavik.Common.Constants;

namespace Dravavik.Monitoring.Services;
internal class MonitorAuditLogger : AuditLogger
{
    private readonly AuditLogger _baseAuditLogger;
    public MonitorAuditLogger(ILoggerFactory loggerFactory, IGenericService genericService, IAuthService authService) : base(genericService, authService)
    {
        // Kept to resolve parent keys that this tree lacks, such as the login key. The as cast
        // yields null if the returned logger is not an AuditLogger.
        _baseAuditLogger = loggerFactory.GetAuditLogger(LoggerCategory.ShellLogger) as AuditLogger;
    }

    protected override void Initialize()
    {
        // "Monitoring" hangs under the login key, and nearly every other key hangs under
        // "Monitoring". "MonitoringGridSync_Playback" is the exception and attaches directly to
        // the login key.
        _workflowTree = new Dictionary<string, AuditNode>
        {
            { "Monitoring" ,new AuditNode(AuditLogConstants.LoginAuditKeys.Login,null) },
            { "MonitoringZoomOnMap" , new AuditNode("Monitoring", null)},
            { "MonitoringPauseTour", new AuditNode("Monitoring",null)},
            { "MonitoringDrag_Drop",new AuditNode("Monitoring",null)},
            { "MonitoringExportedMedia", new AuditNode("Monitoring", null)  },
            { "MonitoringFullScreen", new AuditNode("Monitoring", null)  },
            { "MonitoringFunnel", new AuditNode("Monitoring", null)  },
            { "MonitoringLayout", new AuditNode("Monitoring", null)  },
            { "MonitoringLinkHighlight", new AuditNode("Monitoring", null)  },
            { "MonitoringMapRelativeLoc", new AuditNode("Monitoring", null)  },
            { "MonitoringMapsQuickPlay", new AuditNode("Monitoring", null)  },
            { "MonitoringPaneAudioMute", new AuditNode("Monitoring", null)  },
            { "MonitoringPaneBookmark", new AuditNode("Monitoring", null)  },
            { "MonitoringPaneMap", new AuditNode("Monitoring", null)  },
            { "MonitoringPaneMuseumSrch", new AuditNode("Monitoring", null)  },
            { "MonitoringPanePlayback", new AuditNode("Monitoring", null)  },
            { "MonitoringPaneRefresh", new AuditNode("Monitoring", null)  },
            { "MonitoringPaneRoute_to_Setting", new AuditNode("Monitoring", null)  },
            { "MonitoringpaneSavvi", new AuditNode("Monitoring", null)  },
            { "MonitoringPaneThumbnailSrch", new AuditNode("Monitoring", null)  },
            { "MonitoringPaneZoomDegital", new AuditNode("Monitoring", null)  },
            { "MonitoringStopAll", new AuditNode("Monitoring", null)  },
            { "MonitoringSync", new AuditNode("Monitoring", null)  },
            { "MonitoringGridSync", new AuditNode("Monitoring", null)  },
            { "MonitoringGridSync_Playback", new AuditNode(AuditLogConstants.LoginAuditKeys.Login, null) },
        };
    }

    public override async Task Log(string auditKey, string auditEntryType, string auditOperationType, string userAction)
    {
        var currentParentNode = GetNode(auditKey);
        if (currentParentNode is { })
        {
            // The Id is overwritten on each log, so a child links to its parent's latest entry.
            // For example, logging "Monitoring" at T and then "MonitoringSync" commits parent id
            // T.
            currentParentNode.Id = CurrentEpochTime;

            AuditNode logEntryNode = null;
            // A blank ParentKey leaves logEntryNode null, so the parent id is null. A miss in
            // TryGetValue falls through to the shell logger.
            if (!string.IsNullOrWhiteSpace(currentParentNode.ParentKey) && !_workflowTree.TryGetValue(currentParentNode.ParentKey, out logEntryNode))
            {
                logEntryNode = _baseAuditLogger.GetNode(currentParentNode.ParentKey);
            }
            // Nothing is committed when the key has no node.
            await CommitLog(currentParentNode.Id, logEntryNode?.Id, auditEntryType, auditOperationType, userAction);
        }
    }
}
