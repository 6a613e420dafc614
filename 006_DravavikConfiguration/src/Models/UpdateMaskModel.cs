/*
 * Data shapes for updating a named set of masks tied to an NVR id. Each mask has its own id, name,
 * type, color, pixel size and area.
 */
using System;
using System.Collections.Generic;
using Dravavik.Common.Models;
#pragma warning disable CS8618, CS8625

namespace Dravavik.Configuration.Models;

public class UpdateMaskModel
{
    public Guid Id { get; set; }
    public List<MaskDataModel> Masks { get; set; }
    public string Name { get; set; }
    public Guid NvrId { get; set; }
}

public class MaskDataModel
{
    public string Color { get; set; }
    public Guid Id { get; set; }
    public string MaskType { get; set; }
    public string Name { get; set; }
    public float PixelSize { get; set; }
    public MaskArea Area { get; set; }
}
