namespace Dravavik.Common.Models.Alarms;

/// <summary>
/// None is zero and is the default.
/// </summary>
public enum Scope
{
    None,
    SingleEvent,
    MultipleEvents,
    // Appended for the Configuration module (006), which names these.
    Event,
    EventCondition,
    CompoundLogic
}
