using Dravavik.Common.Models;
using System;
using System.Collections.Generic;

namespace Dravavik.Configuration.Models;

/// <summary>
/// Partner record for a VAX integration: connection details plus the partner resources it exposes.
/// </summary>
public class VaxPartnerModel : PartnerModel
{
    public Credentials Credentials { get; set; }

    public EndPoint EndPoint { get; set; }

    /// <summary>
    /// Holds whole resource objects, unlike PartnerSelectedResources, which holds only integer ids.
    /// </summary>
    public List<PartnerResource> PartnerResources { get; set; }
}

/// <summary>
/// Partner record for a thermal integration. Related resources are kept as plain id strings, not as
/// resource objects.
/// </summary>
public class ThermalPartnerModel : PartnerModel
{
    public EndPoint EndPoint { get; set; }
    public Credentials Credentials { get; set; }

    public Guid ProviderId { get; set; }
    /// <summary>
    /// Port on which this side listens for the partner's events, as opposed to the EndPoint used to
    /// reach the partner.
    /// </summary>
    public int ExternalEventListenerPort { get; set; }
    public List<string> RelatedResources { get; set; }
}

/// <summary>
/// Inherits ErrorModel, so one response can carry either the new Id or the error fields.
/// </summary>
public class CreatePartnerResponse : Dravavik.Common.Models.App.ErrorModel
{
    public string Id { get; set; }
}
