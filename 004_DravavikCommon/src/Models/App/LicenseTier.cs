/*
 * License tiers numbered by position from None 0 to Enterprise 4; None is the default.
 */
namespace Dravavik.Common.Models.App;

public enum LicenseTier
{
    None,
    Core,
    Try,
    Pro,
    Enterprise
}
