/*
 * Records audit entries for named workflow steps and posts them to the server, linking each entry
 * to the entry of its parent step. Each step key maps to an AuditNode in _workflowTree. Register
 * or Log stamps that node with the current epoch-millisecond time as its Id. Log then passes that
 * Id, together with the parent node's last stamped Id, to CommitLog. Entries are posted only while
 * the auth service holds a login response.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Constants;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using Dravavik.Common.Models;

namespace Dravavik.Common.Services;

public class AuditLogger : IAuditLogger
{
    protected readonly IGenericService _genericService;

    private readonly IAuthService _authService;

    /// <summary>
    /// Built by Initialize and keyed by audit key; a subclass adds its own steps by overriding
    /// Initialize.
    /// </summary>
    protected Dictionary<string, AuditNode> _workflowTree;

    public AuditLogger(IGenericService genericService, IAuthService authService)
    {
        _genericService = genericService;
        _authService = authService;
        // Initialize is virtual and called here, so an override runs before a derived class's
        // constructor body has executed.
        Initialize();
    }

    public virtual void Register(string auditKey)
    {
        // Unknown keys are ignored; stamping without logging lets a later child entry reference
        // this step as its parent.
        _workflowTree.TryGetValue(auditKey, out var node);
        if (node != null)
        {
            node.Id = CurrentEpochTime;
        }
    }

    public virtual async Task Log(string auditKey, string auditEntryType, string auditOperationType, string userAction)
    {
        var node = GetNode(auditKey);
        if (node != null)
        {
            node.Id = CurrentEpochTime;
            AuditNode? parentNode = null;
            if (!string.IsNullOrWhiteSpace(node.ParentKey))
            {
                // The parent's Id is whatever it was last stamped with; for Logout that is the Id
                // from the latest Login stamp, or null if Login was never stamped.
                _workflowTree.TryGetValue(node.ParentKey, out parentNode);
            }
            await CommitLog(node.Id, parentNode?.Id, auditEntryType, auditOperationType, userAction);
        }
    }

    protected virtual void Initialize()
    {
        // Logout is a child of Login, and Login has no parent.
        _workflowTree = new Dictionary<string, AuditNode>
        {
            {AuditLogConstants.LoginAuditKeys.Login, new AuditNode(null, null) },
            {AuditLogConstants.LoginAuditKeys.Logout,new AuditNode(AuditLogConstants.LoginAuditKeys.Login,null) }
        };
    }

    /// <summary>
    /// Gets the current epoch time.
    /// </summary>
    public string CurrentEpochTime => DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString();

    public AuditNode GetNode(string key)
    {
        _workflowTree.TryGetValue(key, out var node);
        return node;
    }

    /// <summary>
    /// Commits the audit log.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <param name="parentId">The parent identifier.</param>
    /// <param name="auditEntryType">Type of the audit entry.</param>
    /// <param name="auditOperationType">Type of the audit operation.</param>
    /// <param name="userAction">The user action.</param>
    /// <returns></returns>
    protected async Task CommitLog(string id, string parentId, string auditEntryType, string auditOperationType, string userAction)
    {
        // Without a login response there is no session data, so the entry is dropped silently.
        if (_authService.LoginResponse == null) return;

        var auditData = new AuditLog
        {
            UserName = _authService.Username,
            SessionID = _authService.LoginResponse.SessionId,
            ClientIP = _authService.LoginResponse.ClientIP,
            Token = _authService.LoginResponse.Token,
            UserID = _authService.LoginResponse.User?.UserId,
            ClientName = _authService.LoginResponse.ClientHostName,
            ID = id,
            ParentID = parentId,
            AuditEntryType = auditEntryType,
            AuditOperationType = auditOperationType,
            UserAction = userAction,
        };

        await _genericService.PostAuditLog(auditData);
    }
}
