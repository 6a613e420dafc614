namespace Dravavik.Common.Models.App;

/// <summary>
/// Unknown is zero, the value of an unset state.
/// </summary>
public enum State
{
    Unknown,
    Activated,
    Error,
    Expired,
    Free,
    Trial,
    Valid,
    // Appended for the Configuration module (006), which names these.
    Licensed,
    Evaluation
}
