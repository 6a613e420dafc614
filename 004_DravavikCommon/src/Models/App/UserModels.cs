/*
 * JSON shapes for directory user accounts, authorization roles and feature permissions. A null
 * email or user name is left out when an account is written, and a feature's permission is written
 * as its enum name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dravavik.Common.Models.App
{
    #region Active Directory related

    public class AdUserAccount
    {
        public string[] AuthorizationRoleIds { get; set; }
        public Credentials Credentials { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Email { get; set; }

        public string FirstName { get; set; }
        public string Id { get; set; }
        public string LastName { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string UserName { get; set; }
    }

    #endregion

    #region Roles

    public class AuthRole
    {
        public string Description { get; set; }
        /// <summary>
        /// The permission, group and user fields are typed object, so they take whatever JSON shape
        /// arrives and callers must inspect it.
        /// </summary>
        public object FeaturePermission { get; set; }
        public bool Fixed { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public object ResourcePermission { get; set; }
        public object UserGroupIds { get; set; }
        public object UserIds { get; set; }
    }

    #endregion

    #region Roles

    public class UserPermissions
    {
        public List<Feature> Features { get; set; }
    }

    public class Feature
    {
        public string ExtraData { get; set; }
        public string FeatureId { get; set; }
        public string FeatureName { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public FeaturePermissionKind Permission { get; set; }
    }

    #endregion
}
