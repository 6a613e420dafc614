/*
 * Comparison, logical and matching operators for alarm conditions, each numbered explicitly from
 * And 0 through DoesNotContain 15.
 */
namespace Dravavik.Common.Models.Alarms;

public enum Operator
{
    And = 0,
    AndAlso = 1,
    Equal = 2,
    GreaterThan = 3,
    GreaterThanOrEqual = 4,
    LessThan = 5,
    LessThanOrEqual = 6,
    MethodCall = 7,
    NotEqual = 8,
    Or = 9,
    OrElse = 10,
    Regex = 11,
    XPath = 12,
    // The Configuration module (006) uses these.
    CompoundLogic = 13,
    Contains = 14,
    DoesNotContain = 15
}
