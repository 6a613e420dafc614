/*
 * Enums choosing whether an adorner sits inside or outside, and which icon template applies.
 */
namespace Dravavik.Common.UI.Controls
{
    public enum AdornerPlacement
    {
        Inside,
        Outside,
    }

    public enum IconTemplateType
    {
        HelpTemplate,
        InfoTemplate,
        WarningTemplate
    }
}
