/*
 * Override direction: Activate is 0 and the default, Deactivate is 1.
 */
namespace Dravavik.Common.Models.Resources;

public enum OverrideType
{
    Activate,
    Deactivate
}
