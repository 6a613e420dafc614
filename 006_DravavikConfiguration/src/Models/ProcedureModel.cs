using Dravavik.Common.Models;
using System;
using System.Collections.Generic;

namespace Dravavik.Configuration.Models;

/// <summary>
/// This model represents the structure of procedures in action with actions within each procedure step.
/// </summary>
public class ProcedureModel
{
    /// <summary>
    /// Identifies the procedure step.
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// Gets or sets the list of actions within a procedure.
    /// </summary>
    public List<Dravavik.Common.Models.Action> Actions { get; set; }

    /// <summary>
    /// Gets or sets the status of whether a procedure is enabled or disabled.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Gets or sets the name of the procedure step.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the remark or description of the procedure step.
    /// </summary>
    public string Remark { get; set; }

    /// <summary>
    /// Deletion flag kept on the record itself, so a deleted step still travels in the list.
    /// </summary>
    public bool IsDeleted { get; set; }
}
