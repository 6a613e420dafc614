/*
 * Display actions: show a view (0, the default) or a preset (1).
 */
namespace Dravavik.Common.Models.Resources;

public enum DisplayActionType
{
    DisplayView,
    DisplayPreset
}
