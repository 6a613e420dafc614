/*
 * Carries a tour's settable fields and its TourItem list.
 */
using System.Collections.Generic;
using Dravavik.Common.Models;

namespace Dravavik.Configuration.Models;

public class TourUpdateModel
{
    public string Description { get; set; }
    /// <summary>
    /// Enabled starts true, so an instance that never sets it stays enabled, while Visible starts
    /// false.
    /// </summary>
    public bool Enabled { get; set; } = true;
    public string Id { get; set; }
    public string Name { get; set; }
    public string ShortcutNumber { get; set; }
    public List<TourItem> TourItems { get; set; }
    public bool Visible { get; set; }
}
