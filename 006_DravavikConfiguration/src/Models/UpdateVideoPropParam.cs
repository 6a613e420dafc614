/*
 * Parameter shapes for updating two kinds of source. A video source has a name, visibility, linked
 * audio resources and an optional shortcut number. A PTZ source has a name, visibility and string
 * source properties.
 */
using System;
using System.Collections.Generic;
using Dravavik.Common.Models;
#pragma warning disable CS8618, CS8625

namespace Dravavik.Configuration.Models;

public class UpdateVideoPropParam
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public bool Visible { get; set; }
    public List<LinkedResource> LinkedAudioResources { get; set; }
    public long? ShortcutNumber { get; set; }
}

public class UpdatePtzSourceProp
{
    public Guid Id { get; set; }

    public string[] SourceProperties { get; set; }

    public string Name { get; set; }

    public bool Visible { get; set; }
}
