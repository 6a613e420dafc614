/*
 * Property bags for device-identifier access entries. AccessModel has an Id, AddAccessModel has
 * the same fields without one, and AccessListBulkUpdateModel groups AccessRequest pairs under one
 * BulkId.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Dravavik.Configuration.Models;

public class AccessModel
{
    public string Id { get; set; }
    public string DeviceIdentifier { get; set; }
    public string IdentifierType { get; set; }
    public bool Status { get; set; }
    public string Description { get; set; }
    public string Remark { get; set; }
}

public class AddAccessModel
{
    public string DeviceIdentifier { get; set; }
    public string IdentifierType { get; set; }
    public bool Status { get; set; }
    public string Description { get; set; }
    public string Remark { get; set; }
}

public class AccessListBulkUpdateModel
{
    public Guid BulkId { get; set; }
    public List<AccessRequest> Requests { get; set; }
}

public class AccessRequest
{
    /// <summary>
    /// Both values are Guids, unlike AccessModel.Id, which is a string.
    /// </summary>
    public Guid Id { get; set; }
    public Guid RequestId { get; set; }
}
