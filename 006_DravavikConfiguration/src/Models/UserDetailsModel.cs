/*
 * Models for user authentication and authorization. AuthenticationMode describes an authentication
 * service, and ActiveDirectory holds connection settings. EmergencyAuthPermission names a role, an
 * emergency password, a rollback service and an up time. AuthorizationRole ties feature and
 * resource permissions to user and group IDs, and UpdateAuthRole sends the same without Id and
 * Fixed, with resource permissions as plain strings. UserGroup and the Active Directory group
 * classes describe groups, and EventNotification wraps one such group under a name.
 */
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace Dravavik.Configuration.Models;

public class UserManagement
{
}

public class AuthenticationMode
{
    #region Public Properties

    /// <summary>
    /// Gets or sets a value indicating whether the cloud authentication service is active.
    /// </summary>
    public bool Active { get; set; }

    /// <summary>
    /// Gets or sets the unique identifier of the cloud authentication service.
    /// </summary>
    public string Id { get; set; }

    public string Name { get; set; }

    public string Uri { get; set; }

    #endregion Public Properties
}

public class ActiveDirectory
{
    public string Domain { get; set; }
    public string Host { get; set; }
    public string Password { get; set; }
    public string Username { get; set; }
    public bool UseSSL { get; set; }
}

public class EmergencyAuthPermission
{
    public string AuthorizationRoleId { get; set; }

    public string EmergencyPassword { get; set; }

    public string RollbackAuthenticationServiceId { get; set; }

    public string UpTime { get; set; }
}

public class AuthorizationRole
{
    public string Description { get; set; }

    public List<FeaturePermission> FeaturePermission { get; set; }

    /// <summary>
    /// Fixed is nullable, so an absent value differs from false.
    /// </summary>
    public bool? Fixed { get; set; }

    public Guid Id { get; set; }

    public string Name { get; set; }

    public List<ResourcePermissions> ResourcePermission { get; set; }

    /// <summary>
    /// Role membership uses string IDs here, whereas ActiveDirUserGroup keeps UserIds as Guid.
    /// </summary>
    public List<string> UserGroupIds { get; set; }

    public List<string> UserIds { get; set; }
}

public class FeaturePermission
{
    public string ExtraData { get; set; }

    public string FeatureId { get; set; }

    public string FeatureName { get; set; }

    /// <summary>
    /// Permission serializes as the FeaturePermissionKind name through StringEnumConverter.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public FeaturePermissionKind Permission { get; set; }
}

public class ResourcePermissions
{
    /// <summary>
    /// Each resource gets an array of ResourcePermission values, while ResPermissions in
    /// UpdateAuthRole carries a single string.
    /// </summary>
    public ResourcePermission[] Permission { get; set; }

    public string ResourceId { get; set; }
}

public class PermissionFeature
{
    public string Description { get; set; }

    public string Id { get; set; }

    public string Name { get; set; }
}

public class UserGroup
{
    public string AuthenticationServiceId { get; set; }

    public List<string> AuthorizationRoleIds { get; set; }

    public string Description { get; set; }

    public string Id { get; set; }

    public string Name { get; set; }

    public string NotInActiveDirectory { get; set; }

    public List<string> UserIds { get; set; }
}

public class UpdateAuthRole
{
    public string Description { get; set; }

    public List<FeaturePermission> FeaturePermission { get; set; }

    public string Name { get; set; }

    public List<ResPermissions> ResourcePermission { get; set; }

    public List<string> UserGroupIds { get; set; }

    public List<string> UserIds { get; set; }
}

public class AuthResponse
{
    public string Id { get; set; }
}

public class ResPermissions
{
    public string Permission { get; set; }

    public string ResourceId { get; set; }
}

public class ActiveDirectoryGroup
{
    public string Name { get; set; }
    public string Description { get; set; }
}

public class AddActiveDirectoryGroup : ActiveDirectoryGroup
{
    public string AuthenticationServiceId { get; set; }
}

/// <summary>
/// Each level adds fields. The base has name and description, the next adds the authentication
/// service ID, and this one adds role IDs, a Guid Id and user Guids.
/// </summary>
public class ActiveDirUserGroup : AddActiveDirectoryGroup
{
    public List<string> AuthorizationRoleIds { get; set; }

    public Guid Id { get; set; }

    public List<Guid> UserIds { get; set; }
}

public class EventNotification
{
    public string Name { get; set; }
    public ActiveDirUserGroup Data { get; set; }
}

public class Request
{
    /// <summary>
    /// Request pairs a UserAccount, under the lowercase name user, with a Guid RequestId.
    /// </summary>
    public UserAccount user { get; set; }
    public Guid RequestId { get; set; }
}
