/*
 * Enums choosing a grid placement property for converters and whether values combine with OR or
 * AND.
 */
namespace Dravavik.Common.UI.Converters
{
    public enum Target
    {
        Row,
        Column,
        RowSpan,
        ColumnSpan
    }

    public enum OperatorType 
    {
        ORType,
        ANDType
    }
}
