/*
 * Tells a single preset apart from a tour.
 */
namespace Dravavik.Common.UI.ViewModels;

public enum PresetType { Preset, Tour }
