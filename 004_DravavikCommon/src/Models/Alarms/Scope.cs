namespace Dravavik.Common.Models.Alarms;

/// <summary>
/// None is zero and is the default.
/// </summary>
public enum Scope
{
    None,
    SingleEvent,
    MultipleEvents,
    // The Configuration module (006) uses these.
    Event,
    EventCondition,
    CompoundLogic
}
