/*
 * Severity of a shown message; None is the default value 0.
 */
namespace Dravavik.Common.UI.ViewModels;

public enum WarningType
{
    None,
    Error,
    Warning
}
